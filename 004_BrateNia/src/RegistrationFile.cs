/*
 * Reads and writes a sectioned text settings file, in which a bracketed header line such as
 * [LABELS] starts a section and the lines under it are key=value pairs. The constructor creates
 * nine dictionaries, one per known section, and then calls Load. Load fills them by sending each
 * pair to the dictionary of the most recent recognised header. Callers read or edit the
 * dictionaries through the public properties and call Save to rewrite the whole file from them in
 * a fixed section order. Dispose clears and nulls every dictionary, so Load and Save cannot be
 * used after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TorvoVan;

namespace BrateNia
{
    public class RegistrationFile : ZALDERENFile
    {
        // Static fields to use as reference section headers in the file.
        private const string REGISTRATION_SECTION_HEADER = "[REGISTRATION]";
        private const string FILE_LOCATIONS_SECTION_HEADER = "[FILE LOCATIONS]";
        private const string GENERAL_PRINTING_SECTION_HEADER = "[GENERAL PRINTING]";
        private const string ENVELOPES_SECTION_HEADER = "[ENVELOPES]";
        private const string LABELS_SECTION_HEADER = "[LABELS]";
        private const string GENERAL_SECTION_HEADER = "[GENERAL]";
        private const string THIRD_PARTY_SECTION_HEADER = "[THIRD PARTY]";
        private const string LETTERHEAD_MARGINS_SECTION_HEADER = "[LETTERHEAD MARGINS]";
        private const string LICENSE_AGREEMENT_SECTION_HEADER = "[LICENSE AGREEMENT]";
        /// <summary>
        /// Terminator that Save puts after every pair line and every section. Load does not depend
        /// on it, because ReadLine also accepts a bare line feed.
        /// </summary>
        private const string NL = "\r\n";

        /// <summary>
        /// One dictionary per section. Each is keyed by the trimmed text before the first '=' and
        /// holds the trimmed rest of the line as its value. Keys are case-sensitive because the
        /// default string comparer is used.
        /// </summary>
        private Dictionary<string, string> m_RegistrationData;          // Registration
        private Dictionary<string, string> m_FileLocationData;          // File Locations
        private Dictionary<string, string> m_GeneralPrintingData;       // General Printing
        private Dictionary<string, string> m_EnvelopesData;             // Envelopes
        private Dictionary<string, string> m_LabelsData;                // Labels
        private Dictionary<string, string> m_GeneralData;               // General
        private Dictionary<string, string> m_ThirdPartyData;            // Third Party
        private Dictionary<string, string> m_LetterheadMarginsData;     // Letterhead Margins
        private Dictionary<string, string> m_LicenseAgreementData;      // License Agreement

        /// <summary>
        /// The setters replace a section's dictionary outright. Assigning null makes the next Load
        /// or Save throw a NullReferenceException, since both use every dictionary without a null
        /// check.
        /// </summary>
        public Dictionary<string, string> RegistrationData { get { return m_RegistrationData; } set { m_RegistrationData = value; } }
        public Dictionary<string, string> FileLocationData { get { return m_FileLocationData; } set { m_FileLocationData = value; } }
        public Dictionary<string, string> GeneralPrintingData { get { return m_GeneralPrintingData; } set { m_GeneralPrintingData = value; } }
        public Dictionary<string, string> EnvelopesData { get { return m_EnvelopesData; } set { m_EnvelopesData = value; } }
        public Dictionary<string, string> LabelsData { get { return m_LabelsData; } set { m_LabelsData = value; } }
        public Dictionary<string, string> GeneralData { get { return m_GeneralData; } set { m_GeneralData = value; } }
        public Dictionary<string, string> ThirdPartyData { get { return m_ThirdPartyData; } set { m_ThirdPartyData = value; } }
        public Dictionary<string, string> LetterheadMarginsData { get { return m_LetterheadMarginsData; } set { m_LetterheadMarginsData = value; } }
        public Dictionary<string, string> LicenseAgreementData { get { return m_LicenseAgreementData; } set { m_LicenseAgreementData = value; } }

        /// <summary>
        /// An empty path is rejected with an exception before any dictionary exists. Otherwise the
        /// dictionaries must be created before Load runs, because Load begins by clearing each of
        /// them.
        /// </summary>
        public RegistrationFile(string pFilePath)
            : base(pFilePath)
        {
            if (pFilePath != string.Empty)
            {
                // Initialize the dictionaries that hold the registration data.
                m_RegistrationData = new Dictionary<string, string>();
                m_FileLocationData = new Dictionary<string, string>();
                m_GeneralPrintingData = new Dictionary<string, string>();
                m_EnvelopesData = new Dictionary<string, string>();
                m_LabelsData = new Dictionary<string, string>();
                m_GeneralData = new Dictionary<string, string>();
                m_ThirdPartyData = new Dictionary<string, string>();
                m_LetterheadMarginsData = new Dictionary<string, string>();
                m_LicenseAgreementData = new Dictionary<string, string>();

                // Because construction loads the file, a missing or unreadable file surfaces as an
                // exception from the constructor.
                Load();
            }
            else
            {
                throw new System.Exception("Registration File Object could not be created as there was no file path specified.");
            }
        }

        /// <summary>
        /// Rebuilds all nine dictionaries from the file on disk. Calling it again therefore
        /// discards any edits made through the properties since the last Save.
        /// </summary>
        public override void Load()
        {
            // Reset dictionaries (in case of reload).
            m_EnvelopesData.Clear();
            m_FileLocationData.Clear();
            m_GeneralData.Clear();
            m_GeneralPrintingData.Clear();
            m_LabelsData.Clear();
            m_LetterheadMarginsData.Clear();
            m_LicenseAgreementData.Clear();
            m_RegistrationData.Clear();
            m_ThirdPartyData.Clear();

            // The count of 2 passed to Split cuts a line only at its first '='. For example, "Font
            // = Arial=Bold" gives key "Font" and value "Arial=Bold".
            char[] charSplitter = new char[] { '=' };
            TextReader tr = new StreamReader(FilePath);
            // Starts empty, so a pair that appears before any recognised header matches no case in
            // the inner switch and is dropped.
            string currentSectionHeader = string.Empty;
            string currentLine = string.Empty;

            // Read the file line by line.
            while (tr.Peek() != -1)
            {
                currentLine = tr.ReadLine();

                // Header lines are matched exactly. A line such as "[labels]", or "[LABELS]" with
                // a trailing space, falls to default, has no '=' and is skipped. The pairs after
                // it are then filed under whichever section was current before it.
                switch (currentLine)
                {
                    case REGISTRATION_SECTION_HEADER:       // [REGISTRATION]
                        {
                            currentSectionHeader = REGISTRATION_SECTION_HEADER;
                            break;
                        }
                    case FILE_LOCATIONS_SECTION_HEADER:     // FILE LOCATIONS
                        {
                            currentSectionHeader = FILE_LOCATIONS_SECTION_HEADER;
                            break;
                        }
                    case GENERAL_PRINTING_SECTION_HEADER:   // GENERAL PRINTING
                        {
                            currentSectionHeader = GENERAL_PRINTING_SECTION_HEADER;
                            break;
                        }
                    case ENVELOPES_SECTION_HEADER:          // ENVELOPES
                        {
                            currentSectionHeader = ENVELOPES_SECTION_HEADER;
                            break;
                        }
                    case LABELS_SECTION_HEADER:             // LABELS
                        {
                            currentSectionHeader = LABELS_SECTION_HEADER;
                            break;
                        }
                    case GENERAL_SECTION_HEADER:            // GENERAL
                        {
                            currentSectionHeader = GENERAL_SECTION_HEADER;
                            break;
                        }
                    case THIRD_PARTY_SECTION_HEADER:        // THIRD PARTY
                        {
                            currentSectionHeader = THIRD_PARTY_SECTION_HEADER;
                            break;
                        }
                    case LETTERHEAD_MARGINS_SECTION_HEADER: // LETTERHEAD MARGINS
                        {
                            currentSectionHeader = LETTERHEAD_MARGINS_SECTION_HEADER;
                            break;
                        }
                    case LICENSE_AGREEMENT_SECTION_HEADER:  // LICENSE AGREEMENT
                        {
                            currentSectionHeader = LICENSE_AGREEMENT_SECTION_HEADER;
                            break;
                        }
                    default:
                        {
                            // If it isn't at the end of a file with no information, or isn't a section header, it is part of a pair.
                            string[] splitString = currentLine.Split(charSplitter, 2);

                            // A line with no '=' splits into a single element and is ignored. This
                            // covers blank lines and any other text that is not a recognised
                            // header.
                            if (splitString.Length > 1)
                            {
                                // Remove any carriage returns or new lines and assign key value pairs.
                                splitString[1] = splitString[1].Replace("\r", string.Empty).Replace("\n", string.Empty);
                                // Trimming both parts makes "  Margin =  10 " and "Margin=10" load
                                // the same way. It also removes the spaces that Save writes around
                                // '='.
                                splitString[0] = splitString[0].Trim();
                                splitString[1] = splitString[1].Trim();

                                // Dictionary.Add throws ArgumentException when a key repeats
                                // within one section. That ends the load partway, leaving the
                                // entries read so far in place.
                                switch (currentSectionHeader)
                                {
                                    case REGISTRATION_SECTION_HEADER:
                                        {
                                            m_RegistrationData.Add(splitString[0], splitString[1]);
                                            break;
                                        }
                                    case FILE_LOCATIONS_SECTION_HEADER:
                                        {
                                            m_FileLocationData.Add(splitString[0], splitString[1]);
                                            break;
                                        }
                                    case GENERAL_PRINTING_SECTION_HEADER:
                                        {
                                            m_GeneralPrintingData.Add(splitString[0], splitString[1]);
                                            break;
                                        }
                                    case ENVELOPES_SECTION_HEADER:
                                        {
                                            m_EnvelopesData.Add(splitString[0], splitString[1]);
                                            break;
                                        }
                                    case LABELS_SECTION_HEADER:
                                        {
                                            m_LabelsData.Add(splitString[0], splitString[1]);
                                            break;
                                        }
                                    case GENERAL_SECTION_HEADER:
                                        {
                                            m_GeneralData.Add(splitString[0], splitString[1]);
                                            break;
                                        }
                                    case THIRD_PARTY_SECTION_HEADER:
                                        {
                                            m_ThirdPartyData.Add(splitString[0], splitString[1]);
                                            break;
                                        }
                                    case LETTERHEAD_MARGINS_SECTION_HEADER:
                                        {
                                            m_LetterheadMarginsData.Add(splitString[0], splitString[1]);
                                            break;
                                        }
                                    case LICENSE_AGREEMENT_SECTION_HEADER:
                                        {
                                            m_LicenseAgreementData.Add(splitString[0], splitString[1]);
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                }
            }

            tr.Close();
        }

        /// <summary>
        /// Overwrites the file, since append is false. Each section is written in a fixed order as
        /// its header line, then one "key = value" line per entry, then a blank line. A section
        /// with no entries still gets its header, so the file always has all nine headers after a
        /// save.
        /// </summary>
        public override void Save()
        {
            TextWriter tw = new StreamWriter(FilePath, false);

            tw.Write("[REGISTRATION]\r\n");

            foreach (KeyValuePair<string, string> currentKeyPair in m_RegistrationData)
            {
                // Keys must not contain '=' if the file is to reload the same way. For example,
                // key "a=b" with value "c" is written as "a=b = c" and reads back as key "a" with
                // value "b = c". Values may contain '=', because Load splits only at the first
                // one.
                tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + NL);
            }

            tw.Write(NL);

            tw.Write("[FILE LOCATIONS]\r\n");

            foreach (KeyValuePair<string, string> currentKeyPair in m_FileLocationData)
            {
                tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + NL);
            }

            tw.Write(NL);

            tw.Write("[GENERAL PRINTING]\r\n");

            foreach (KeyValuePair<string, string> currentKeyPair in m_GeneralPrintingData)
            {
                tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + NL);
            }

            tw.Write(NL);

            tw.Write("[ENVELOPES]\r\n");

            foreach (KeyValuePair<string, string> currentKeyPair in m_EnvelopesData)
            {
                tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + NL);
            }

            tw.Write(NL);

            tw.Write("[LABELS]\r\n");

            foreach (KeyValuePair<string, string> currentKeyPair in m_LabelsData)
            {
                tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + NL);
            }

            tw.Write(NL);

            tw.Write("[GENERAL]\r\n");

            foreach (KeyValuePair<string, string> currentKeyPair in m_GeneralData)
            {
                tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + NL);
            }

            tw.Write(NL);

            tw.Write("[THIRD PARTY]\r\n");

            foreach (KeyValuePair<string, string> currentKeyPair in m_ThirdPartyData)
            {
                tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + NL);
            }

            tw.Write(NL);

            tw.Write("[LETTERHEAD MARGINS]\r\n");

            foreach (KeyValuePair<string, string> currentKeyPair in m_LetterheadMarginsData)
            {
                tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + NL);
            }

            tw.Write(NL);

            tw.Write("[LICENSE AGREEMENT]\r\n");

            foreach (KeyValuePair<string, string> currentKeyPair in m_LicenseAgreementData)
            {
                tw.Write(currentKeyPair.Key + " = " + currentKeyPair.Value + NL);
            }

            // The blank line after each section is skipped by Load, because it has no '='.
            tw.Write(NL);

            tw.Flush();
            tw.Close();
        }

        /// <summary>
        /// Runs the managed cleanup and then tells the garbage collector that no finalizer needs to
        /// run for this object.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does work only when isDisposing is true. The _isDisposed flag turns any later call into
        /// a no-op. Each dictionary is cleared and set to null, so afterwards the properties return
        /// null, and Load or Save would throw on the first dictionary they touch.
        /// </summary>
        protected void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (!_isDisposed)
                {
                    if (m_EnvelopesData != null)
                    {
                        m_EnvelopesData.Clear();
                        m_EnvelopesData = null;
                    }

                    if (m_FileLocationData != null)
                    {
                        m_FileLocationData.Clear();
                        m_FileLocationData = null;
                    }

                    if (m_GeneralData != null)
                    {
                        m_GeneralData.Clear();
                        m_GeneralData = null;
                    }

                    if (m_GeneralPrintingData != null)
                    {
                        m_GeneralPrintingData.Clear();
                        m_GeneralPrintingData = null;
                    }

                    if (m_LabelsData != null)
                    {
                        m_LabelsData.Clear();
                        m_LabelsData = null;
                    }

                    if (m_LetterheadMarginsData != null)
                    {
                        m_LetterheadMarginsData.Clear();
                        m_LetterheadMarginsData = null;
                    }

                    if (m_LicenseAgreementData != null)
                    {
                        m_LicenseAgreementData.Clear();
                        m_LicenseAgreementData = null;
                    }

                    if (m_RegistrationData != null)
                    {
                        m_RegistrationData.Clear();
                        m_RegistrationData = null;
                    }

                    if (m_ThirdPartyData != null)
                    {
                        m_ThirdPartyData.Clear();
                        m_ThirdPartyData = null;
                    }

                    _isDisposed = true;
                }
            }
        }
    }
}
