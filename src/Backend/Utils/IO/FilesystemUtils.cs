   /*
    * Holds file system helpers: creating or wiping directories, renaming a bad file aside with an
    * ".err" suffix, JSON load and save through fastJSON, and free disk space. Failures in the
    * rename and in JSON conversion are logged and swallowed, so callers get a default value or no
    * change. Free space comes from the native _getAvailableDiskSpace declared in
    * FilesystemUtils_Ios.cs.
    */
   using System;
   using System.IO;
   using AiUnity.NLog.Core;
   using fastJSON;
   using PeldaRia.Logging;
   using PeldaRia.Utils;

   namespace Sydenor.Backend.Utils.IO
   {
       internal static partial class FilesystemUtils
       {
           private static readonly NLogger log = SydenorLogger.GetLogger();

           /// <summary>
           /// Creates the folder that will hold fileName, so "data/cache/a.json" ensures
           /// "data/cache".
           /// </summary>
           public static void EnsureDirsForFile(string fileName)
           {
               EnsureDirs(Path.GetDirectoryName(fileName));
           }

           public static void EnsureDirs(string dir)
           {
               if (Directory.Exists(dir))
               {
                   return;
               }
               
               Directory.CreateDirectory(dir);
           }
           
           /// <summary>
           /// Deletes dir with all its contents and then recreates it empty.
           /// </summary>
           public static void EnsureClearDirs(string dir)
           {
               if (Directory.Exists(dir))
               {
                   Directory.Delete(dir, true);
               }
               
               Directory.CreateDirectory(dir);
           }
           
           public static void MoveErrorFileToBak(string filePath)
           {
              try
              {
                 // Any existing ".err" file is deleted first, because File.Move throws when the
                 // destination already exists; if anything fails, only a warning is logged.
                 string bakName = filePath + ".err";
                 if (File.Exists(bakName))
                 {
                    File.Delete(bakName);
                 }
                 
                 File.Move(filePath, bakName);
              }
              catch (Exception e)
              {
                 log.Warn("MoveErrorFileToBak failed: path: " + filePath + ", error: " + e.StrictToString());
              }
           }

           #region Json utils
           public static T SimpleJsonLoad<T>(string path)
           {
              string fileContentJson = FileUtils.ReadAllText(path);
              // Null or empty file text returns default(T) without trying to parse.
              if (string.IsNullOrEmpty(fileContentJson))
              {
                 return default(T);
              }
              
              try
              {
                 return fastJSON.JSON.ToObject<T>(fileContentJson);
              }
              catch (Exception e)
              {
                 log.Error(e, $"Error deserializing {typeof(T)} from: {path}");
              }

              return default(T);
           }

           public static void SimpleJsonSave(string path, object obj)
           {
              // Saving null deletes the file instead of writing JSON.
              if (obj == null)
              {
                 FileUtils.DeleteFile(path);
                 return;
              }
              
              //
              // Save json string to file
              //
              string jsonText;
              try
              {
                 jsonText = JSON.ToJSON(obj);
              }
              catch (Exception e)
              {
                 // On a serialization error the existing file stays untouched; write errors from
                 // FileUtils.WriteAllText are not caught here.
                 log.Error(e, $"Error serializing {obj.GetType()} to: {path}");
                 return;
              }

              FileUtils.WriteAllText(path, jsonText);
           }
           #endregion

           public static long GetFreeSpace(string path, long keepDriveSpaceBytes = 0L)
           {
              long freeSpace = _getAvailableDiskSpace();
              // A result of -1 from the native call is returned as it is. Otherwise the reserve is
              // subtracted and the result is clamped at zero: 500 free with 200 kept gives 300,
              // and with 600 kept gives 0.
              if (freeSpace == -1L)
              {
                 return -1L;
              }

              freeSpace -= keepDriveSpaceBytes;
              if (freeSpace <= 0L)
              {
                 return 0L;
              }

              return freeSpace;
           }
       }
   }
