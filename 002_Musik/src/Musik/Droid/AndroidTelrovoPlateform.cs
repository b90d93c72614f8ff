/*
 * Downloads a track's audio and cover image from their URLs and stores them as files on the
 * device, through a service registered with Xamarin.Forms' DependencyService. The public
 * WriteBytesInLocalMusikFolder drives the flow: it names both files after the track's Id and calls
 * the audio writer and then the image writer. Each writer prepares a Brisano subfolder, recreates
 * the target file, fills it with bytes from GetBytes and asks the media scanner to index it. The
 * resulting paths are stored on the Download object, and a last method returns the image folder as
 * the database location.
 */
using System;
using System.IO;
using System.Net;
using Android.App;
using Java.IO;
using Musik.Droid;
using Musik.Models;
using Musik.Services;
using IxtaRo.Models;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidTelrovoPlateform))]
namespace Musik.Droid
{
    public class AndroidTelrovoPlateform : ITelrovoPlateform
    {

        /// <summary>
        /// Rewrites "brisano" to "torlalio" in the URL before downloading; the share path in
        /// MainActivity does the same rewrite. Any network or HTTP failure yields null instead of
        /// an exception.
        /// </summary>
        byte[] GetBytes(string url)
        {
            try
            {
                byte[] bytes;
                using (WebClient clientMain = new WebClient())
                {
                    // string.Replace is ordinal and case-sensitive, so every lowercase "brisano"
                    // is rewritten while "Brisano" is left alone; DownloadData blocks until the
                    // whole body is in memory.
                    bytes = clientMain.DownloadData(url.Replace("brisano","torlalio"));
                }
                return bytes;
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// Saves a cover image under Personal/Brisano and returns its absolute path. Returns null
        /// when the download yields no bytes or the file cannot be written.
        /// </summary>
        private string WriteBytesInLocalImageFolder(string url,string filepath)
        {
            var folderAbsolutePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var folderAppPath = new Java.IO.File(folderAbsolutePath, "Brisano");
            // File.Exists is false for a directory, so this branch runs on every call;
            // CreateDirectory does nothing when the folder is already there.
            if(!System.IO.File.Exists(folderAppPath.Path))
            {
                System.IO.Directory.CreateDirectory(folderAppPath.Path);
            }
            
            var file = new Java.IO.File(folderAppPath, filepath);
            try
            {
                // Any earlier file with this name is deleted and an empty one created before the
                // download starts, so when GetBytes then returns null an empty file is left at
                // this path.
                if (!file.Exists())
                {
                    file.CreateNewFile();
                }
                else
                {
                    file.Delete();
                    file.CreateNewFile();
                }
                
                var byteOfFile = GetBytes(url);

                if (byteOfFile != null)
                {
                    var fileWriter = new Java.IO.FileOutputStream(file);
                    try
                    {
                        fileWriter.Write(byteOfFile);
                    }
                    finally
                    {
                        fileWriter.Close();
                    }

                    // Registers the written file with the media scanner so other apps can find it;
                    // with a null callback the call does not wait for the scan to finish.
                    Android.Media.MediaScannerConnection.ScanFile(Android.App.Application.Context, new string[] { file.ToString() }, null, null);
                }
                else
                {
                    // Returning here skips the media scan, and the public method treats null as a
                    // failed write.
                    return null;
                }
                
            }
            catch (Java.IO.IOException ex)
            {
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
            return file.AbsolutePath;
        }

        /// <summary>
        /// Same flow as the image writer, but targets MyMusic/Brisano for the audio file.
        /// </summary>
        private string WriteBytesInLocalMusikFolder(string url, string filepath)
        {
            var folderAbsolutePath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            var folderAppPath = new Java.IO.File(folderAbsolutePath, "Brisano");
            if (!System.IO.File.Exists(folderAppPath.Path))
            {
                System.IO.Directory.CreateDirectory(folderAppPath.Path);
            }
            
            var file = new Java.IO.File(folderAppPath, filepath);
            try
            {
                if (!file.Exists())
                {
                    file.CreateNewFile();
                }
                else
                {
                    file.Delete();
                    file.CreateNewFile();
                }

                var byteOfFile = GetBytes(url);

                if(byteOfFile != null)
                {
                    var fileWriter = new Java.IO.FileOutputStream(file);
                    try
                    {
                        fileWriter.Write(byteOfFile);
                    }
                    finally
                    {
                        fileWriter.Close();
                    }
                    Android.Media.MediaScannerConnection.ScanFile(Android.App.Application.Context, new string[] { file.ToString() }, null, null);
                }
                else
                {
                    return null;
                }
                
            }
            catch (Java.IO.IOException ex)
            {
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
            return file.AbsolutePath;
        }

        /// <summary>
        /// Download is passed by ref and only its SongUrl and ImageUrl are set; for a Piste with Id
        /// "42" it writes MyMusic/Brisano/42.mp3 and then Personal/Brisano/42.jpg, returning true
        /// only when both writes give a path. A null track or Id returns false without touching
        /// download, and a failed image write leaves the audio file on disk and its path in
        /// SongUrl.
        /// </summary>
        public bool WriteBytesInLocalMusikFolder(ref  Download download, Piste piste)
        {
            if(piste != null)
            {
                var fileName = piste.Id;
                if(fileName != null)
                {
                    download.SongUrl = WriteBytesInLocalMusikFolder(piste.SongUrl, fileName + ".mp3");
                    if(download.SongUrl != null)
                    {
                        download.ImageUrl = WriteBytesInLocalImageFolder(piste.ImageUrl, fileName + ".jpg");
                        if(download.ImageUrl != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the Personal/Brisano folder, creating it if needed, for the app's database. It
        /// is the same folder the cover images are written to.
        /// </summary>
        public string GetTelrovoMusikDatabasePath()
        {
            var folderAbsolutePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var folderAppPath = new Java.IO.File(folderAbsolutePath, "Brisano");
            if (!System.IO.File.Exists(folderAppPath.Path))
            {
                System.IO.Directory.CreateDirectory(folderAppPath.Path);
            }
            return folderAppPath.Path;
        }
    }
}
