/*
 * Merges every .sql file found under the application's base directory into one UTF-8 file in that
 * directory. Paths are gathered depth first. Each matching file is read with the encoding that
 * EncodingType detects, and its text is appended after a GO line and comments that give the time
 * and the file name. Outputs from earlier runs are skipped by their name prefix. The merged text
 * is written under a timestamped name, and the console then waits for Enter before closing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SQLMergeApp
{
    class Program
    {


        /// <summary>
        /// Adds a directory's files, sorted by path, before recursing into each sorted
        /// subdirectory, so each folder's files are merged ahead of its subfolders' files.
        /// </summary>
        private static void LoadFilePaths(string path, List<string> filePaths)
        {
            filePaths.AddRange(Directory.GetFiles(path).OrderBy(m => m).ToList());
            var dir = Directory.GetDirectories(path).OrderBy(m => m).ToList();

            dir.ForEach(m =>
            {
                LoadFilePaths(m, filePaths);
            });
        }
        static void Main(string[] args)
        {

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            List<string> filePaths = new List<string>();

            Console.BackgroundColor = ConsoleColor.Yellow;
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("此工具解决了不同编码格式文件合并后中文乱码问题");
            Console.BackgroundColor = ConsoleColor.Blue;
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("如果出现合并后中文乱码，请将BUG反馈给王小明");
            Console.ResetColor();
            Console.WriteLine("合并文件列表");
            //获取所有文件夹中的sql文件

            LoadFilePaths(baseDirectory, filePaths);

            //每次拼接后自带换行
            StringBuilder contentSql = new StringBuilder();

            //存储打开Sql的源文件的编码格式
            Encoding openEncoding = Encoding.Default;

            // Counts only the files actually merged, and numbers them in the console listing.
            int mergeCount = 0;
            filePaths.ForEach(filePath =>
            {
                // The match is case-insensitive. Earlier merged outputs of this tool are skipped.
                if (filePath.EndsWith(".sql", StringComparison.CurrentCultureIgnoreCase) && !Path.GetFileName(filePath).StartsWith("sql合并文件_", StringComparison.Ordinal))
                {
                    openEncoding = EncodingType.GetEncoding(filePath);
                    // The base directory ends in a separator, so replacing it with "~/" shows a
                    // path relative to it; the namespace is also stripped from the encoding's type
                    // name.
                    Console.WriteLine($"文件{++mergeCount}：{filePath.Replace(baseDirectory,"~/")}    文件编码：{ openEncoding.ToString().Replace("System.Text.", string.Empty)}");

                    //以打开时编码的方式读取
                    string content = File.ReadAllText(filePath, openEncoding);

                    //追加换行符以增强格式
                    contentSql.AppendLine("GO");
                    contentSql.AppendLine($"/*此脚本由工具创建于:{DateTime.Now}*/");
                    contentSql.AppendLine("/*文件: " + filePath.Replace(baseDirectory, "~/") + " 文件编码格式：" + openEncoding.ToString().Replace("System.Text.", string.Empty) + "*/");
                    contentSql.AppendLine(content);
                }
            });
            Console.WriteLine($"共合并了{mergeCount}个文件");
            //在此应用程序执行的根目录（一般为debug目录下），创建合并后的文件，以UTF8编码保存，这样不会导致不同编码格式文件合并后中文乱码问题
            string mergePath = baseDirectory + "sql合并文件_"+DateTime.Now.ToString("yyyyMMddHHmmss") + ".sql";
            // Encoding.UTF8 writes a byte order mark at the start of the merged file.
            File.WriteAllText(mergePath, contentSql.ToString(),Encoding.UTF8);
            Console.Write("合并后的文件路径："+mergePath.Replace(baseDirectory,"~/"));
            // Keeps the console window open until Enter is pressed.
            Console.ReadLine();
        }
    }
}
