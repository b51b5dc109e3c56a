/*
 * Defines the commands exchanged with a device over JalsaZo's ACommand protocol, each with a fixed
 * id. The desktop side builds a request with Request and reads Reply after HandleResponse. The
 * device side runs Run over its Folder inside Execute. Names and texts travel as UTF-8, and a
 * file's name and bytes are joined by a zero byte. Instances made with no folder serve the
 * desktop; DeviceCommands builds the device's set, one of each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JalsaZo;
using MiraTix.CALTETIA.Common;

namespace MiraTix.DeviceCommunication.TcpCommunicationsFramework
{
    /// <summary>
    /// A command the desktop sends to the device over the TCP connection. The desktop builds the
    /// request and reads the reply; the device, which holds its inspections in Folder, executes it.
    /// A reply is the success flag followed by the command's data.
    /// </summary>
    public abstract class SyncCommand : ACommand
    {
        /// <summary>
        /// UTF-8 is used for names, lists and payload text on both sides; error messages go out in
        /// ASCII instead.
        /// </summary>
        protected static readonly Encoding Text = Encoding.UTF8;

        protected SyncCommand(int id, string name, string folder)
        {
            m_CommandID = id;
            m_CommandFriendlyName = name;
            Folder = folder;
        }

        /// <summary>The device's folder of inspections (device side only).</summary>
        public string Folder { get; private set; }

        /// <summary>The data of the reply, after the success flag.</summary>
        public byte[] Reply { get; private set; }

        protected abstract byte[] Request();
        protected abstract byte[] Run(byte[] request);

        public override bool CreateRequest(ref PacketHeader pRequest, ref string pErrors)
        {
            pRequest = GetDefaultPacketHeader();
            // The packet's data is exactly the command's request bytes, with nothing in front.
            pRequest.Data.AddRange(Request());
            return true;
        }

        public override PacketHeader Execute(PacketHeader pCommand)
        {
            PacketHeader response = GetDefaultPacketHeader();
            try
            {
                // The reply starts with one flag byte. It is SUCCESS_FLAG followed by the
                // command's data, or, when Run throws, FAIL_FLAG followed by the exception
                // message.
                byte[] reply = Run(pCommand.Data.ToArray());
                response.Data.Add(SUCCESS_FLAG);
                response.Data.AddRange(reply);
            }
            catch (Exception ex)
            {
                response.Data.Add(FAIL_FLAG);
                response.Data.AddRange(Encoding.ASCII.GetBytes(ex.Message));
            }
            return response;
        }

        public override bool HandleResponse(PacketHeader pResponse, ref string pErrors)
        {
            bool success = base.HandleResponse(pResponse, ref pErrors);
            if (success)
            {
                // Drops the flag byte, so for a GetFile reply of the flag plus 10 bytes, Reply
                // holds just the 10 file bytes.
                Reply = pResponse.Data.Skip(1).ToArray();
            }
            return success;
        }

        /// <summary>The commands a device answers, over its folder of inspections.</summary>
        public static List<ACommand> DeviceCommands(string folder)
        {
            // Ids 300 to 303, one command each, all sharing the one folder.
            return new List<ACommand> { new ListInspectionsCommand(folder), new PutFileCommand(folder), new GetFileCommand(folder), new DeleteFilesCommand(folder) };
        }

        protected string DevicePath(string name)
        {
            // Keeps only the last segment of the name, so sub\a.xml becomes a.xml directly inside
            // Folder.
            return Path.Combine(Folder, Path.GetFileName(name));
        }

        protected static byte[] Join(string name, byte[] data)
        {
            // For the name "a.frm" and data {1, 2}, the request is the five name bytes, a 0 byte,
            // then 1 and 2.
            return Text.GetBytes(name + "\0").Concat(data).ToArray();
        }

        protected static string Split(byte[] request, out byte[] data)
        {
            // Only the first zero byte ends the name, so the data may hold zeros but the name must
            // not.
            int end = Array.IndexOf(request, (byte)0);
            data = request.Skip(end + 1).ToArray();
            return Text.GetString(request, 0, end);
        }
    }

    /// <summary>The device's inspections, six lines each: name, address, date, report type, finalised, PC path.</summary>
    public class ListInspectionsCommand : SyncCommand
    {
        public ListInspectionsCommand(string folder = null) : base(300, "ListInspections", folder) { }

        public List<InspectionPreview> Inspections()
        {
            // An empty reply splits into one empty line and so gives no previews.
            string[] lines = Text.GetString(Reply).Split('\n');
            var previews = new List<InspectionPreview>();
            // The loop stops before a group of fewer than six lines, so a trailing partial group
            // is dropped. A value holding a newline would shift every later group.
            for (int i = 0; i + 5 < lines.Length; i += 6)
            {
                // IsFinalised is true only for the text "True", which is what bool.ToString gives
                // on the device.
                previews.Add(new InspectionPreview { Name = lines[i], Address = lines[i + 1], Date = lines[i + 2], ReportType = lines[i + 3], IsFinalised = lines[i + 4] == bool.TrueString, LocalPCFilePath = lines[i + 5] });
            }
            return previews;
        }

        protected override byte[] Request() { return new byte[0]; }

        protected override byte[] Run(byte[] request)
        {
            var lines = new List<string>();
            // Only files with the property extension count. The first line of each group is the
            // file's name, not a value read from the file.
            foreach (string file in Directory.GetFiles(Folder, "*" + Property.FILE_EXT))
            {
                Property property = Property.LoadPropertyFromXmlFile(file);
                // Missing values become empty lines, so every inspection keeps exactly six lines.
                lines.AddRange(new[] { Path.GetFileName(file), property.Address?.Value ?? string.Empty, property.InspectionDate?.Value ?? string.Empty,
                    property.ReportType ?? string.Empty, property.Finalised.ToString(), property.LocalFormPath ?? string.Empty });
            }
            return Text.GetBytes(string.Join("\n", lines));
        }
    }

    /// <summary>Puts a file onto the device under its name.</summary>
    public class PutFileCommand : SyncCommand
    {
        private readonly string _name;
        private readonly byte[] _data;

        public PutFileCommand(string folder = null) : base(301, "PutFile", folder) { }

        /// <summary>
        /// Chains to the folder constructor with a null folder, which makes this the desktop-side
        /// form.
        /// </summary>
        public PutFileCommand(string name, byte[] data) : this()
        {
            _name = name;
            _data = data;
        }

        protected override byte[] Request() { return Join(_name, _data); }

        protected override byte[] Run(byte[] request)
        {
            byte[] data;
            string name = Split(request, out data);
            // Overwrites any file of that name already on the device.
            File.WriteAllBytes(DevicePath(name), data);
            return new byte[0];
        }
    }

    /// <summary>Gets a file of the device by its name.</summary>
    public class GetFileCommand : SyncCommand
    {
        private readonly string _name;

        public GetFileCommand(string folder = null) : base(302, "GetFile", folder) { }

        public GetFileCommand(string name, bool request) : this()
        {
            _name = name;
        }

        protected override byte[] Request() { return Text.GetBytes(_name); }

        protected override byte[] Run(byte[] request)
        {
            // A missing file makes ReadAllBytes throw, which Execute turns into a failure reply
            // carrying the message.
            return File.ReadAllBytes(DevicePath(Text.GetString(request)));
        }
    }

    /// <summary>Deletes files of the device by their names.</summary>
    public class DeleteFilesCommand : SyncCommand
    {
        private readonly string[] _names;

        public DeleteFilesCommand(string folder = null) : base(303, "DeleteFiles", folder) { }

        public DeleteFilesCommand(string[] names) : this()
        {
            _names = names;
        }

        protected override byte[] Request() { return Text.GetBytes(string.Join("\n", _names)); }

        protected override byte[] Run(byte[] request)
        {
            // Empty names are dropped, so an empty list deletes nothing. File.Delete does not
            // throw for a file that is not there.
            foreach (string name in Text.GetString(request).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                File.Delete(DevicePath(name));
            }
            return new byte[0];
        }
    }
}
