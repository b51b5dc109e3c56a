/*
 * Holds an XML-serializable list entry that pairs a creation date with a filename, and an image
 * holder with static helpers that turn an image file into JPEG bytes. LoadImageAsByteArray calls
 * LoadImageFromFile, which reads the file and, when both target sizes are given and differ from
 * the image, calls ResizeImage. LoadImageFromFile owns the decoded image and disposes the original
 * whenever ResizeImage hands back a different instance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using TorvoVan;

namespace MiraTix.Manager
{
    [XmlRoot("ActionRequestFormListItem")]
    public class ActionRequestFormListItem
    {
        #region Ctors / Dtors
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild entries during
        /// deserialization.
        /// </summary>
        public ActionRequestFormListItem() { }
        public ActionRequestFormListItem(DateTime pDateCreated, string pFilename)
        {
            m_DateCreated = pDateCreated;
            m_Filename = pFilename;
        }
        ~ActionRequestFormListItem() { }
        #endregion

        #region Properties
        /// <summary>
        /// Both properties are written as attributes on the ActionRequestFormListItem element, not
        /// as child elements.
        /// </summary>
        [XmlAttribute("DateCreated")]
        public DateTime DateCreated { get { return m_DateCreated; } set { m_DateCreated = value; } }

        [XmlAttribute("Filename")]
        public string Filename { get { return m_Filename; } set { m_Filename = value; } }
        #endregion

        #region Variables
        private DateTime m_DateCreated;
        private string m_Filename;
        #endregion
    }

    

    public class ImageFile
    {
        #region Ctors / Dtors
        public ImageFile()
        {
            m_ImageData = null;
        }
        ~ImageFile()
        { }
        #endregion

        #region Properties
        public string AssociatedFieldName { get { return m_AssociatedFieldName; } set { m_AssociatedFieldName = value; } }
        
        public string Filename { get { return m_Filename; } set { m_Filename = value; } }

        public byte[] ImageData { get { return m_ImageData; } set { m_ImageData = value; } }
        #endregion

        #region Methods
        public static byte[] LoadImageAsByteArray(string filePath, int width = -1, int height = -1)
        {
            byte[] result;
            // The using block disposes whichever Image LoadImageFromFile returns, whether that is
            // the original or a resized copy.
            using (Image image = LoadImageFromFile(filePath, width, height ))
            {
                if (image == null)
                    return null;

                using (MemoryStream ms = new MemoryStream())
                { 
                    // The output is always JPEG, whatever the source file's format was.
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    result = ms.ToArray();
                    ms.Close();
                    ms.Dispose();
                    image.Dispose();
                }
            }
            return result;
        }

        public static System.Drawing.Image LoadImageFromFile(string filePath, int width = -1, int height = -1)
        {
            if (String.IsNullOrWhiteSpace(filePath))
                return null;

            Image image = Image.FromFile(filePath);
            if (image == null)
                return null;

            // A -1 in either dimension means no resizing, so the image comes back at its original
            // size.
            if (width == -1 || height == -1)
                return image;

            if (height == image.Height && width == image.Width)
                return image;

            Image resized;
            // For portrait images the two target sizes are swapped before ResizeImage is called,
            // so the larger target value applies to the image's height.
            if (image.Height > image.Width)
            {
                resized = ResizeImage(image, height, width);
            }
            else
            {
                resized = ResizeImage(image, width, height);
            }

            // ResizeImage returns the same instance when the sizes already match, so disposing it
            // then would hand back a disposed image.
            if (!ReferenceEquals(resized, image))
                image.Dispose();
            return resized;
        }
        
        /// <summary>
        /// Returns either imgPhoto itself or a new Bitmap that the caller must dispose.
        /// </summary>
        public static System.Drawing.Image ResizeImage(Image imgPhoto, int Width, int Height)
        {
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;
            // Figure out the ratio
            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;
            
            if (Width == sourceWidth && Height == sourceHeight )
                return imgPhoto;
            
            nPercentW = ((float)Width / (float)sourceWidth);
            nPercentH = ((float)Height / (float)sourceHeight);

            // The larger of the two ratios is used, so the result covers the target box and can
            // exceed it in one dimension. For example, 1600x900 scaled to 800x600 gives ratios of
            // 0.5 and about 0.667. The 0.667 ratio wins, giving 1066x600 after truncation.
            if (nPercentH < nPercentW)
                nPercent = nPercentW;
            else
                nPercent = nPercentH;

            // New Width and Height
            int destWidth = (int)(sourceWidth * nPercent);
            int destHeight = (int)(sourceHeight * nPercent);

            Bitmap bmPhoto = new Bitmap(destWidth, destHeight);
            using (System.Drawing.Graphics grPhoto = System.Drawing.Graphics.FromImage(bmPhoto))
            {
                grPhoto.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                grPhoto.InterpolationMode =
                    System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                grPhoto.PixelOffsetMode =
                    System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                // The whole source image is drawn scaled into the new bitmap, so nothing is
                // cropped.
                grPhoto.DrawImage(imgPhoto,0,0,destWidth, destHeight);
                return bmPhoto;
            }
        }
        #endregion

        public const int MaxImageWidth = 800;
        public const int MaxImageHeight = 600;

        #region Variables
        private string m_Filename;
        private string m_AssociatedFieldName;
        private byte[] m_ImageData;
        #endregion
    }
}
