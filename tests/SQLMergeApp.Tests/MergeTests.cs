/*
 * Two xUnit tests of a SQL script merger. The first runs the tool under mono in a fresh temp
 * folder of scripts with mixed encodings, then checks the console count and that one new merged
 * file holds a UTF-8 BOM followed by a header and body for each script, top-level files before
 * subfolders. The second calls EncodingType.GetEncoding directly and expects Encoding.Default for
 * files that are too short or not valid UTF-8.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SQLMergeApp.Tests
{
    public class MergeTests
    {
        [Fact]
        public void MergesEachScriptInItsOwnEncodingIntoOneUtf8File()
        {
            // A unique folder per run keeps repeated runs from seeing each other's scripts or
            // outputs.
            string folder = Path.Combine(Path.GetTempPath(), "sqlmerge_" + Guid.NewGuid().ToString("N"));
            // The subfolder's name sorts before the files, so the order shows files come first.
            Directory.CreateDirectory(Path.Combine(folder, "a_sub"));
            // The start arguments name the executable by a relative path resolved against the
            // working directory, so it must sit in the folder being merged.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLMergeApp.exe"), Path.Combine(folder, "SQLMergeApp.exe"));
            File.WriteAllText(Path.Combine(folder, "b.sql"), "SELECT 1; -- 无签名", new UTF8Encoding(false));
            File.WriteAllText(Path.Combine(folder, "c.sql"), "SELECT 2; -- 有签名", new UTF8Encoding(true));
            // The upper-case extension is still expected in the merge.
            File.WriteAllText(Path.Combine(folder, "d.SQL"), "SELECT 3; -- 小端", Encoding.Unicode);
            // Code page 936 text carries no BOM, so the tool has to detect it another way; the
            // header then shows the class name I18N.CJK.CP936 from the encoding mono supplies.
            File.WriteAllText(Path.Combine(folder, "e.sql"), "SELECT 4; -- 国标", Encoding.GetEncoding(936));
            File.WriteAllText(Path.Combine(folder, "a_sub", "f.sql"), "SELECT 5; -- 大端", Encoding.BigEndianUnicode);
            // Neither this file nor the earlier output counts toward the expected five.
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "不是脚本", Encoding.UTF8);
            // An earlier run's output is not merged again.
            string earlier = Path.Combine(folder, "sql合并文件_20260101000000.sql");
            File.WriteAllText(earlier, "SELECT 0; -- 上次合并", Encoding.UTF8);

            var start = new ProcessStartInfo("mono", "SQLMergeApp.exe")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.GetEncoding(936),
            };
            start.EnvironmentVariables["LANG"] = "zh_CN.GBK";
            string console;
            using (Process process = Process.Start(start))
            {
                // Closing input ends any read the tool makes from it, so the tool cannot block on
                // it.
                process.StandardInput.Close();
                // Reading all output before waiting avoids a deadlock on a full pipe.
                console = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }

            Assert.Contains("共合并了5个文件", console);
            string merged = Assert.Single(Directory.GetFiles(folder, "sql合并文件_*.sql"), f => f != earlier);
            byte[] bytes = File.ReadAllBytes(merged);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
            string text = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
            // Regex template: the timestamp is matched loosely by [^*]+, and \r?\n accepts either
            // line ending.
            string header = @"GO\r?\n/\*此脚本由工具创建于:[^*]+\*/\r?\n/\*文件: ~/{0} 文件编码格式：{1}\*/\r?\n{2}\r?\n";
            string expected = string.Concat(
                string.Format(header, "b.sql", "UTF8Encoding", "SELECT 1; -- 无签名"),
                string.Format(header, "c.sql", "UTF8Encoding", "SELECT 2; -- 有签名"),
                string.Format(header, "d.SQL", "UnicodeEncoding", "SELECT 3; -- 小端"),
                string.Format(header, "e.sql", @"I18N\.CJK\.CP936", "SELECT 4; -- 国标"),
                string.Format(header, "a_sub/f.sql", "UnicodeEncoding", "SELECT 5; -- 大端"));
            // The anchors ensure no other text, such as the earlier output, appears.
            Assert.Matches("^" + expected + "$", text);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FallsBackToDefaultForShortFilesAndInvalidUtf8()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 0xEF });
            Assert.Same(Encoding.Default, EncodingType.GetEncoding(path));
            // 0xA9 is a UTF-8 continuation byte with no lead byte.
            File.WriteAllBytes(path, new byte[] { 0x41, 0x42, 0x43, 0xA9, 0x44 });
            Assert.Same(Encoding.Default, EncodingType.GetEncoding(path));
            // GBK text whose last character looks like a cut-off UTF-8 sequence.
            File.WriteAllBytes(path, new byte[] { 0x41, 0x42, 0x43, 0xE4, 0xB8 });
            Assert.Same(Encoding.Default, EncodingType.GetEncoding(path));
            File.Delete(path);
        }
    }
}
