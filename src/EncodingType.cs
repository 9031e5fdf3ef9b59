/*
 * Guesses a file's text encoding from its bytes, so that it can be read without garbling Chinese
 * text. The path overload opens the file and hands the stream to the stream overload. That
 * overload reads the whole content and checks, in order, for a UTF-16 big-endian mark, a UTF-16
 * little-endian mark, and then a UTF-8 mark or a byte pattern that is valid UTF-8. If none of
 * these match, it falls back to the default encoding.
 */
using System;
using System.Text;
using System.IO;

namespace SQLMergeApp
{
    /// <summary>
    /// 解决sql文件编码问题
    /// </summary>
    class EncodingType
    {
        /// <summary>
        /// 给定文件的路径，读取文件的二进制数据，判断文件的编码类型
        /// </summary>
        /// <param name="FILE_NAME">文件路径</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetEncoding(String FILE_NAME)
        {
            using (FileStream fs = new FileStream(FILE_NAME, FileMode.Open, FileAccess.Read))
            {
                // The stream was just opened, so reading starts at its first byte.
                return GetEncoding(fs);
            }
        }
        public static System.Text.Encoding GetEncoding(FileStream fs)
        {
            System.Text.Encoding reVal = Encoding.Default;
            using (BinaryReader r = new BinaryReader(fs, System.Text.Encoding.Default))
            {
                int i;
                // Files of 3 bytes or fewer skip detection and get the default encoding, as do
                // files too long for an int, because TryParse then leaves 0.
                int.TryParse(fs.Length.ToString(), out i);
                if (i > 3)
                {
                    byte[] bytes = r.ReadBytes(i);
                    if (bytes[0] == 0xFE && bytes[1] == 0xFF)
                    {
                        reVal = Encoding.BigEndianUnicode;
                    }
                    else if (bytes[0] == 0xFF && bytes[1] == 0xFE)
                    {
                        reVal = Encoding.Unicode;
                    }
                    else if (bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF || IsUTF8Bytes(bytes))
                    {
                        // Pure ASCII content also passes IsUTF8Bytes, so it is reported as UTF-8
                        // rather than the default encoding.
                        reVal = Encoding.UTF8;
                    }
                }
                return reVal;
            }
        }
        /// <summary>
        /// 判断是否是不带 BOM 的 UTF8 格式
        /// </summary>
        /// <param name="data"></param> 
        /// <returns></returns> 
        private static bool IsUTF8Bytes(byte[] data)
        { 
            // Holds how many bytes remain in the current character; 1 means the next byte must
            // begin a new character.
            int charByteCounter = 1;
            for (int i = 0; i < data.Length; i++)
            {
                byte curByte = data[i];
                if (charByteCounter == 1)
                {
                    if (curByte >= 0x80)
                    {
                        // Counts the lead byte's high 1 bits: 0xE4 (11100100) gives 3, so two
                        // continuation bytes must follow. A lone 10xxxxxx byte gives 1 and is
                        // rejected, and so does 0xFE, which gives 7.
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Continuation bytes must have the form 10xxxxxx, so masking with 0xC0 must
                    // leave 0x80.
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    charByteCounter--;
                }
            }
            // A sequence cut off at the end of the data is not UTF-8.
            if (charByteCounter > 1)
            {
                return false;
            } 
            return true;
        }
    }
}
