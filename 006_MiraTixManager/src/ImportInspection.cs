/*
 * Reads an inspection Property from an XML import file and moves every photo it references out of
 * the import folder into a photos folder, rewriting the item and action image lists to the new
 * paths. The LoadProperty overloads all end in the four-argument one. That overload loads the file
 * and picks a photos folder, which is a per-property subfolder of the user's photos folder when
 * none is given. It then walks rooms, items and lessor, tenant and agent actions down to GetImage,
 * which moves each file. DeleteImportInspectionFile walks the same lists to remove whatever image
 * files, and the import file itself, are still in the import folder. Folder defaults come from the
 * shared UserProfile singleton.
 */
using TorvoVan;
using MiraTix.CALTETIA.Common;
using ZenriTo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MiraTix.Manager
{
    public static class ImportInspection
    {
        private static Property LoadPropertyFromFile(string propertyFilename)
        {
            return utils.LoadXml<Property>(propertyFilename);
        }

        /// <summary>
        /// The subfolder is keyed on at most the first 20 characters of the address value, passed
        /// through IOWrapper.SafeFileName, so a 30-character address contributes only its first 20.
        /// A null property or a null Address yields the user's base photos folder unchanged.
        /// </summary>
        public static string GetPhotosFolderFromProperty(Property importProperty)
        {
            string photosFolder = UserProfile.SingletonInstance.CurrentUserSettings.LocalPhotosFolder;
            if (importProperty?.Address == null)
            {
                return photosFolder;
            }
            string address = importProperty.Address.Value;
            string addressHead = IOWrapper.SafeFileName(address.Substring(0, Math.Min(address.Length, 20)), "");
                
            return Path.Combine(photosFolder, addressHead);
        }

        /// <summary>
        /// Empty photo paths returned by GetImage are dropped, so the list returned can be shorter
        /// than the list passed in. Both folders get a trailing separator because GetImage joins
        /// names to them by plain concatenation.
        /// </summary>
        private static List<string> GetImageFiles(IEnumerable<string> imageList, string localFolder, string photosFolder, string suggestDestFileNamePrefix="")
        {
            // A blank folder falls back to the user's base photos folder, and the folder is
            // created when absent so that GetImage can move files into it.
            if (string.IsNullOrWhiteSpace(photosFolder))
            {
                photosFolder = UserProfile.SingletonInstance.CurrentUserSettings.LocalPhotosFolder;
            }
            if (!Directory.Exists(photosFolder))
            {
                Directory.CreateDirectory(photosFolder);
            }
            localFolder = localFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? localFolder : localFolder + Path.DirectorySeparatorChar;
            photosFolder = photosFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? photosFolder : photosFolder + Path.DirectorySeparatorChar;
            return imageList.Select(imageFilename=>GetImage(imageFilename, localFolder, photosFolder,suggestDestFileNamePrefix)).Where(imageFilePath=> !string.IsNullOrWhiteSpace(imageFilePath)).ToList();
        }

        /// <summary>
        /// A name that starts with a number, optionally with leading '-', followed by "_image" gets
        /// that number replaced by the prefix, provided the prefix is non-empty and at most 50
        /// characters. For example "-123_image4.jpg" with prefix "Unit2" becomes
        /// "Unit2_image4.jpg". Blank names come back as they are. When folder plus name exceeds 260
        /// characters, the result is the string's hash code followed by the part from "_image" on,
        /// or by the extension when there is no "_image".
        /// </summary>
        private static string SafeImageFileName(string imageFileName, string destinationFolder, string suggestedDestFileNamePrefix)
        {
            if (string.IsNullOrWhiteSpace(imageFileName))
            {
                return imageFileName;
            }
            int imageLocation = imageFileName.IndexOf("_image", System.StringComparison.Ordinal);
            string safeImageFileName = imageFileName;

            int dummy;
            if (imageLocation!=-1 && int.TryParse(imageFileName.Substring(0,imageLocation).TrimStart('-'),out dummy) && !string.IsNullOrWhiteSpace(suggestedDestFileNamePrefix) && suggestedDestFileNamePrefix.Length<=50)
            {
                safeImageFileName = suggestedDestFileNamePrefix + imageFileName.Substring(imageLocation);
            }
            string fullImageFilename = Path.Combine(destinationFolder, safeImageFileName);
            if (fullImageFilename.Length <= 260)
            {
                return safeImageFileName;
            }
            
            //  destination file name is too long, use a hashcode as the filename instead of the original filename 
            //  but keep the extension and "imageXXXX" part of the filename
            string extension = Path.GetExtension(safeImageFileName);
            int safeImageLocation = safeImageFileName.IndexOf("_image", System.StringComparison.Ordinal);
            return safeImageFileName.GetHashCode() + (safeImageLocation != -1 ? safeImageFileName.Substring(safeImageLocation) : string.Empty + extension);
        }

        /// <summary>
        /// Returns the path in the photos folder whenever a file ends up there, otherwise the
        /// import-folder path, even if no file exists at it. An existing local file replaces any
        /// file already at the destination. On a repeat load the local file is gone but the
        /// migrated one exists, so the migrated path is still returned.
        /// </summary>
        private static string GetImage(string imageFilePath, string localFolder, string photoFolder,
            string suggestDestFileNamePrefix)
        {
            // Only the file name of the stored path is used, made safe with "-" as the replacement
            // argument, and that same safe name is looked for in the import folder.
            string imageFileName = IOWrapper.SafeFileName(FileFunctions.GetFileNameOnly(imageFilePath),"-");
            string migratedFileName = photoFolder + SafeImageFileName(imageFileName,photoFolder,suggestDestFileNamePrefix);
            string localFileName = localFolder + imageFileName;

            if (File.Exists(localFileName))
            {
                if (File.Exists(migratedFileName))
                {
                    File.Delete(migratedFileName);
                }
                File.Move(localFileName, migratedFileName);
            }

            if (File.Exists(migratedFileName))
            {
                if (File.Exists(localFileName))
                {
                    File.Delete(localFileName);
                }
                return migratedFileName;
            }
            return localFileName;
        }

        /// <summary>
        /// Files not present in the folder are skipped, so entries whose files GetImage already
        /// moved away delete nothing.
        /// </summary>
        private static void DeleteImageFiles(IEnumerable<string> pImageList, string pLocalFolder)
        {
            // Only the file name of each entry is kept and looked for in the local folder.
            foreach (string fileNameE in pImageList.Select(strImageFilename => Path.Combine(pLocalFolder, FileFunctions.GetFileNameOnly(strImageFilename))).Where(File.Exists))
                File.Delete(fileNameE);
        }

        private static void GetRoomInfo(Property property, string importFolder, string pPhotosFolder)
        {
            for (int r = 0; r < property.Rooms.Count; r++)
            {
                GetRoomItemInfo(property, r, importFolder, pPhotosFolder);
            }
        }

        /// <summary>
        /// Item images get a prefix tying them to this property: the file name of LocalPCFilePath,
        /// or the first address line when that is blank. Action images below keep their own names,
        /// because an empty prefix turns off renaming in SafeImageFileName.
        /// </summary>
        private static void GetRoomItemInfo(Property property, int roomIndex, string importFolder, string pPhotosFolder)
        {
            foreach (ItemRecord itm in property.Rooms[roomIndex].Items)
            {
                // get the property form name & appendTo address lines to uniquely identify images
                string appendTo = FileFunctions.GetFileNameOnly(property.LocalPCFilePath ?? string.Empty);
                if (string.IsNullOrWhiteSpace(appendTo) && property.Address != null)
                {
                    appendTo = AddressType.GetAddressLine1(property.Address.Value);
                }

                itm.ImageFiles = GetImageFiles(itm.ImageFiles, importFolder, pPhotosFolder, appendTo);
                GetRoomItemActions(itm.LessorActions, importFolder, pPhotosFolder);
                GetRoomItemActions(itm.TenantActions, importFolder, pPhotosFolder);
                GetRoomItemActions(itm.AgentActions, importFolder, pPhotosFolder);
            }
        }

        private static void GetRoomItemActions(ActionRequestList actions, string importFolder, string pPhotosFolder)
        {
            if (actions != null && actions.ActionRequests.Count > 0)
            {
                foreach (ActionRequest ar in actions.ActionRequests)
                {
                    ar.ImageFiles = GetImageFiles(ar.ImageFiles, importFolder, pPhotosFolder,"");
                }
            }
        }

        private static void DeleteActionImages(ActionRequestList actions, string importFolder)
        {
            if (actions != null && actions.ActionRequests.Count > 0)
            {
                foreach (ActionRequest ar in actions.ActionRequests)
                {
                    DeleteImageFiles(ar.ImageFiles, importFolder);
                }
            }
        }
        
        /// <summary>
        /// An empty photos folder makes the four-argument overload derive the folder from the
        /// property's address.
        /// </summary>
        public static Property LoadProperty(string importFullFileName)
        {
            return LoadProperty(importFullFileName, string.Empty);
        }
        
        /// <summary>
        /// The folder is split from the file name only so the four-argument overload can join them
        /// again. The "create form file" result is discarded here.
        /// </summary>
        public static Property LoadProperty(string importFullFileName, string photosFolder)
        {
            bool dummy = false;
            string importFileName = Path.GetFileName(importFullFileName);
            string importFolder = Path.GetDirectoryName(importFullFileName);
            return LoadProperty(importFileName, importFolder, photosFolder, ref dummy);
        }

        public static Property LoadProperty(string importFileName, string importFolder, string photosFolder)
        {
            bool createZALDERENFormFile = false;
            return LoadProperty(importFileName, importFolder, photosFolder, ref createZALDERENFormFile);
        }

        /// <summary>
        /// Loading moves image files as a side effect, so the import folder changes. The flag is
        /// only ever set to true, when LocalFormPath does not name an existing file; otherwise the
        /// caller's value is left as it was.
        /// </summary>
        public static Property LoadProperty(string importFileName, string importFolder, string photosFolder, ref bool createZALDERENFormFile)
        {
            Property property = LoadPropertyFromFile(Path.Combine(importFolder, importFileName));
            if (string.IsNullOrWhiteSpace(photosFolder))
            {
                photosFolder = GetPhotosFolderFromProperty(property);    
            }
            GetRoomInfo(property, importFolder, photosFolder);

            if (!File.Exists(property.LocalFormPath))
            {
                createZALDERENFormFile = true;
            }

            return property;
        }

        /// <summary>
        /// Returns the index of the first library item whose Address and FileFullName both match
        /// the given item, ignoring case under the current culture, or -1 when none does.
        /// </summary>
        public static int LibraryItemExists(LibraryItem pLibraryItem, Library pLibrary)
        {
            int searchIndex = -1;
            for (int i = 0; i < pLibrary.Items.Count; i++)
            {
                if (pLibrary.Items[i].Address.Equals(pLibraryItem.Address, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (pLibrary.Items[i].FileFullName.Equals(pLibraryItem.FileFullName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        searchIndex = i;
                        break;
                    }
                }
            }
            return searchIndex;
        }

        /// <summary>
        /// Removes, by file name, whatever image files of items and of their lessor, tenant and
        /// agent actions are still in the import folder, then the import file itself if it is
        /// present.
        /// </summary>
        public static void DeleteImportInspectionFile(string pImportFileName, string pImportFolder, Property pProperty)
        {
            foreach (Room rmE in pProperty.Rooms)
            {
                foreach (ItemRecord itmE in rmE.Items)
                {
                    DeleteImageFiles(itmE.ImageFiles, pImportFolder);
                    DeleteActionImages(itmE.LessorActions, pImportFolder);
                    DeleteActionImages(itmE.TenantActions, pImportFolder);
                    DeleteActionImages(itmE.AgentActions, pImportFolder);
                }
            }
            if (File.Exists(Path.Combine(pImportFolder, pImportFileName)))
                File.Delete(Path.Combine(pImportFolder, pImportFileName));
        }
    }
}
