/*
 * Returns the given path if it is free, otherwise the first free variant made by appending an
 * underscore and a counter to the name.
 */
namespace RALSARO.Common
{
    public class Utility
    {

        public static string NumberingNewFile(string path)
        {
            var number = 1;
            // When there is no directory part, Combine gets an empty string and the result is just
            // the numbered file name.
            var directory = System.IO.Path.GetDirectoryName(path) ?? "";
            var file_name = System.IO.Path.GetFileNameWithoutExtension(path);
            var ext = System.IO.Path.GetExtension(path);

            if (ext == "")
            {
                // Without an extension the counter goes at the end: with log and log_1 taken, the
                // result is log_2.
                while (System.IO.Path.Exists(path))
                {
                    path = System.IO.Path.Combine(directory, file_name + "_" + number.ToString());
                    number = number + 1;
                }
            }
            else
            {
                while (System.IO.Path.Exists(path))
                {
                    // The counter goes before the extension: report.txt tries report_1.txt, then
                    // report_2.txt, until one exists as neither file nor directory.
                    path = System.IO.Path.Combine(directory, $"{file_name}_{number}{ext}");
                    number = number + 1;
                }
            }

            return path;
        }
    }
}
