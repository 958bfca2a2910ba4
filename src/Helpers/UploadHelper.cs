/*
 * Stores uploaded files in a Docs folder under the application root and deletes them by name.
 * StoreDocument creates the folder when it is absent, picks an unused file name and returns an
 * app-relative path starting "~/Docs/". RemoveDocument takes a name relative to that folder.
 */
using System;
using System.IO;
using System.Web;

namespace MvcLiteBlog.Helpers
{
    internal class UploadHelper
    {
        internal static string StoreDocument(HttpPostedFileBase uploadedFile)
        {
            var directory = HttpContext.Current.Server.MapPath("~");
            var target = Path.Combine(directory, "Docs");
            if (!Directory.Exists(target))
            {
                Directory.CreateDirectory(target);
            }
            // GetFileName keeps only the last segment of the client-supplied name.
            var fileName = Path.GetFileName(uploadedFile.FileName);
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            var path = string.Format("{0}\\{1}", target, fileName);

            // On a clash, a counter is put before the extension until a free name is found. If
            // report.pdf and report-1.pdf both exist, the file is saved as report-2.pdf.
            if (File.Exists(path))
            {
                var count = 0;
                do
                {
                    count++;
                    fileName = string.Format("{0}-{1}{2}", nameWithoutExtension, count, extension);
                    path = string.Format("{0}\\{1}", target, fileName);
                } while (File.Exists(path));
            }

            uploadedFile.SaveAs(path);

            return string.Format("~/Docs/{0}", fileName);
        }

        internal static void RemoveDocument(string vpath)
        {
            var docs = Path.GetFullPath(HttpContext.Current.Server.MapPath("~/Docs"));
            var path = Path.GetFullPath(HttpContext.Current.Server.MapPath(string.Format("~/Docs/{0}", vpath)));
            // The trailing separator stops a sibling such as Docs2 from passing the prefix test. A
            // resolved path outside Docs returns without deleting, and so does a missing file.
            var prefix = docs.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
