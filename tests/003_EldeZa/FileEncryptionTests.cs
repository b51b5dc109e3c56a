/*
 * Checks that FileEncryption.Encrypt changes the bytes of a text under its own encoding, and that
 * Decrypt gives back the same text with its line breaks and accented character.
 */
using EldeZa;
using Xunit;

namespace MiraTix.Tests.EldeZa
{
    public class FileEncryptionTests
    {
        [Fact]
        public void EncryptedDataFileDecryptsToTheSameText()
        {
            string text = "Title line\r\nKitchen = Clean and tidy é\r\n";
            byte[] data = FileEncryption.Encrypt(text);
            Assert.NotEqual(System.Text.Encoding.GetEncoding(FileEncryption.EncodingName).GetBytes(text), data);
            Assert.Equal(text, FileEncryption.Decrypt(data));
        }
    }
}
