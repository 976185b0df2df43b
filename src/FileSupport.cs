// <summary>
// Abstracts away some common file handling support functions.
// </summary>
using System;
using System.IO;
using Obvivia.Interfaces.ErrorLog;

namespace Obvivia.Reseller.SOLVATEC
{
    // <summary>
    // Helper functions to deal with the filesystem.
    // This wraps safe handling of path strings and FileInfo
    // to reduce the impact of referenced directories which have
    // been removed or have no write access.
    // </summary>
    public class FileSupport
    {
		// ----------------------------------------------------------
		// <summary>
		// Delete a file, if it can be found.
		// Don't raise any important exceptions or errors
		// as we don't care that the delete failed.
		// </summary>
		public static void SafeKill( string Filename )
        {
			try
            {
				if ( File.Exists( Filename ) == false ) return;
				SafeKill( new FileInfo( Filename ) );
			}
			catch ( Exception any )
            {
				ErrorService.Log( any );
			}
		}


		// ----------------------------------------------------------
		// <summary>
		// Delete a file, if it can be found.
		// Don't raise any important exceptions or errors
		// as we don't care that the delete failed.
		// </summary>
		public static void SafeKill( FileInfo TargetFile )
        {
			try
            {
				// Clearing the attributes first lets read-only files be deleted, since Delete
				// throws on them.
				TargetFile.Attributes = FileAttributes.Normal;
				TargetFile.Delete();
			}
			catch ( Exception any )
            {
				ErrorService.Log( any );
			}
		}

		// ----------------------------------------------------------
		// <summary>
		// Mark a file as writable, if it can be found
		// Don't raise any important exceptions or errors
		// as we don't care that it failed.
		// </summary>
		public static void MakeWritable( string Filename )
        {
			try
            {
				if ( File.Exists( Filename ) == false ) return;
				MakeWritable( new FileInfo( Filename ) );
			}
			catch ( Exception any )
            {
				ErrorService.Log( any );
			}
		}

		// ----------------------------------------------------------
		// <summary>
		// Mark a file as writable
		// Don't raise any important exceptions or errors
		// as we don't care that it failed.
		// </summary>
		public static void MakeWritable( FileInfo TargetFile )
        {
			try
            {
				TargetFile.Attributes = FileAttributes.Normal;
			}
			catch ( Exception any )
            {
				ErrorService.Log( any );
			}
		}

		// ----------------------------------------------------------
		// <summary>
		// Remove a directory, if it can be found.
		// Only delete empty directories, so we have to remove the
		// contents first.
		//
		// Don't raise any exceptions or errors as we don't care that the
		// delete failed.
		// </summary>
		public static void SafeKillDirectory( string Dirname )
        {
			try
            {
				if ( Directory.Exists( Dirname ) == false ) return;
				SafeKillDirectory( new DirectoryInfo( Dirname ) );
			}
			catch ( Exception any )
            {
				ErrorService.Log( any );
			}
		}

		// ----------------------------------------------------------
		// <summary>
		// Remove a directory, if it can be found.
		// Only delete empty directories, so we have to remove the
		// contents first.
		//
		// Don't raise any exceptions or errors as we don't care that the
		// delete failed.
		// </summary>
		public static void SafeKillDirectory( DirectoryInfo TargetDirectory )
        {
			try
            {
				SafePurgeDirectory( TargetDirectory );
				// Delete without the recursive flag removes only an empty directory. Anything the
				// purge left behind makes it throw, and that is only logged.
				TargetDirectory.Delete();
			}
			catch ( Exception any )
            {
				ErrorService.Log( any );
			}
		}


		// ----------------------------------------------------------
		// <summary>
		// Remove the contents of a non-empty directory
		//
		// Don't raise any exceptions or errors as we don't care that the
		// delete failed.
		// </summary>
		public static void SafePurgeDirectory( string Dirname )
        {
			try
            {
				if ( Directory.Exists( Dirname ) == false ) return;
				SafePurgeDirectory( new DirectoryInfo( Dirname ) );
			}
			catch ( Exception any )
            {
				ErrorService.Log( any );
			}
		}


		// ----------------------------------------------------------
		// <summary>
		// Remove the contents of a non-empty directory
		//
		// Don't raise any exceptions or errors as we don't care that the
		// delete failed.
		// </summary>
		public static void SafePurgeDirectory( DirectoryInfo TargetDirectory )
        {
			try
            {
				// A root directory has no Parent. This exception is caught and logged below, so
				// the caller sees nothing removed.
				if ( TargetDirectory.Parent == null ) throw new Exception("Deleting or purging the root diretory is a bad idea.");
				if ( TargetDirectory == null )  throw new Exception("Deleting or purging the root diretory is a bad idea.");
				
				// Each subdirectory and file catches its own failure, so one locked entry does not
				// stop the rest of the purge.
				foreach ( DirectoryInfo directory in TargetDirectory.GetDirectories() )
                {
					SafeKillDirectory( directory );
				}
			
				foreach ( FileInfo file in TargetDirectory.GetFiles() )
                {
					SafeKill( file );
				}
			}
			catch ( Exception any )
            {
				ErrorService.Log( any );
			}
		}
	
		// ----------------------------------------------------------
		// <summary>
		// Purge a directory of older files with a given extension.
		// Files younger than the testdate are untouched.
		//
		// Don't raise any exceptions or errors as we don't care that
		// the delete failed.
		// </summary>
		public static void SafePurgeDirectory(
		        string Dirname,
		        string TargetExtension,
		        int AgeInDays )
        {
			try
            {
				if ( Directory.Exists( Dirname ) == false ) return;
				// The cutoff is midnight today minus AgeInDays. With 7, files last written before
				// midnight seven days ago go. With 0, anything written before today goes.
				DateTime TestDate = DateTime.Today.Subtract(new TimeSpan( AgeInDays,0,0,0));

				// TargetExtension should include the dot: ".tmp" gives "*.tmp". Windows matches a
				// three-letter pattern against longer extensions too, so "*.htm" also finds
				// ".html".
				foreach (string dir in Directory.GetFiles(Dirname,"*"+TargetExtension))
                {
					FileInfo fi = new FileInfo(dir);
					
					DateTime FileDate = fi.LastWriteTime;
					if (FileDate < TestDate)
                    {
						SafeKill( fi.FullName );
					}
				}
			}
			catch ( Exception any )
            {ErrorService.Log( any );}                
		}
	
	
		// ----------------------------------------------------------
		// <summary>
		// Delete or rename a file.
		// 
		// Attempt to delete the file.
		// If that fails due to an authorization error then
		// rename it instead, (so that when the error is seen
		// by the user a different error will not be generated).
		// </summary>
		public static void KillOrRename( string Filename )
        {
			try
            {
				// Redundant set attributes.
				if ( File.Exists( Filename ) )
                {
					// Clearing the attributes keeps a read-only file from blocking the delete.
					File.SetAttributes( Filename, FileAttributes.Normal );
					File.Delete( Filename );
				}
			}
			catch ( UnauthorizedAccessException uae )
            {
				// Only an access failure takes this branch. It picks the first free name in the
				// same folder: "C:\x\a.txt" becomes "C:\x\Deleted a-1.txt", then "-2" and so on. A
				// failing Move is not caught by the clause below and reaches the caller.
				ErrorService.Log( uae );
				// Rename Case
				string StorageDirectory = Path.GetDirectoryName(Filename);
				string Extension = Path.GetExtension(Filename);
				string TruncatedName = Path.GetFileNameWithoutExtension(Filename);

				int count = 1; 
				while ( true )
                {
					string RenamedFile 
					    = String.Format("Deleted {0}-{1}{2}",
						                TruncatedName, count, Extension);
					RenamedFile = Path.Combine(StorageDirectory, RenamedFile );
					if (File.Exists(RenamedFile) == false )
                    {
						File.Move( Filename, RenamedFile );
						break;
					}
					count ++;
				}
			}
			catch ( Exception lastchance )
            {
				// Unlike the Safe helpers, any other failure reaches the caller.
				throw lastchance;
			}
		}



		// ----------------------------------------------------------
		// <summary>
		// Filename support.
		// Returns the name without extension
		// It is different from the standard function because
		// multiple extensions should be allowed.
		//
		// </summary>
		public static string GetFileNameWithoutExtension( string s )
        {
			// Dots inside the name become underscores and the last segment is dropped: "a.b.c"
			// gives "a_b", "name" stays "name", ".cfg" gives "". A null argument throws.
			string nameonly = String.Empty;
			string extension = String.Empty;

			bool InExtensionSyntax = false;
			foreach (char c in s )
            {
				if ( InExtensionSyntax )
                {    
					if ( c == '.')
                    {
						// add to the name,
						// and begin to look for another.
						nameonly += "_" + extension;
						extension = String.Empty;
					}
                    else
                    {
						extension += c;
					}
				}
                else
                {
					if ( c == '.')  // found the start of the extension
                    {
						InExtensionSyntax = true;
						extension = String.Empty;
					}
                    else
                    {
						nameonly += c;
					}
				}
			}
			return nameonly;
		}		


            // ----------------------------------------------------------
        // <summary>
        // Write a text file, obliterating the previous.
        // </summary>
        public static void WriteTextFile( string Filename, string Value )
        {
            // FileMode.Create cannot overwrite a read-only file, so the old file is cleared and
            // removed first.
            FileSupport.SafeKill( Filename );

            FileStream fs = 
                new FileStream( Filename
                                , FileMode.Create
                                , FileAccess.Write
                                , FileShare.None );

            // StreamWriter writes UTF-8 without a byte order mark.
            StreamWriter os = new StreamWriter( fs );

            try
            {
                os.Write( Value );
            }
            finally
            {
                // Closing the writer flushes it and also closes the FileStream.
                os.Close();
            }
        }


		// ----------------------------------------------------------
		public static string SharedDocumentsFolder
        {
			get
            {
				// Uses the Common Documents folder.
				try
                {
					// Reads the machine-wide value. A missing key makes ok null, and the exception
					// is caught. An empty string means "not available": missing key, empty value
					// or a folder that does not exist.
					String openkey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
					String key = @"Common Documents";

					Microsoft.Win32.RegistryKey ok = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(openkey,false);

					String commonfolderpath = Convert.ToString (ok.GetValue(key,string.Empty));
					ok.Close();

					if ( commonfolderpath == string.Empty ) return string.Empty;

					if ( Directory.Exists( commonfolderpath ) == false ) return string.Empty;

					return commonfolderpath;
				}
                catch
                {
					return string.Empty;
				}
			}
		}



		// ----------------------------------------------------------
		public static void CopyDirectory(string SourceDir, string DestDir)
        {
			// Nothing is caught here, so failures reach the caller. CreateDirectory also creates
			// missing parent folders.
			if(!Directory.Exists(DestDir))
            {
				Directory.CreateDirectory(DestDir);
			}
			
			foreach(string file in Directory.GetFileSystemEntries(SourceDir))
            {
				String srcName = file;
				String dstName = Path.Combine(DestDir, Path.GetFileName(file));
				
				// GetFileSystemEntries returns folders and files together. Folders are copied
				// recursively, and files overwrite any existing copy.
				if(Directory.Exists(srcName))
                {
					CopyDirectory(srcName, dstName);
				}
                else
                {
					File.Copy(srcName, dstName, true);
				}
			}
		}

		// -------------------------
		public static void GrantFullControlToUsers ( string Filename )
        {
			// The group is found by SID, so its localized account name does not matter. Any
			// failure is only logged.
			try
            {
				// Create a SID for BUILTIN\Users
				System.Security.Principal.SecurityIdentifier s = new System.Security.Principal.SecurityIdentifier (
				    System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null);

				// Obtain the NT Account for this SID on this system
				System.Security.Principal.NTAccount ntaccount = (System.Security.Principal.NTAccount) s.Translate (typeof (System.Security.Principal.NTAccount));

				// Assign Full Control access to users
				System.Security.AccessControl.FileSystemRights fsr = System.Security.AccessControl.FileSystemRights.FullControl;

				// Create a filesystem access rule to grant these rights
				System.Security.AccessControl.FileSystemAccessRule fsar = new System.Security.AccessControl.FileSystemAccessRule (ntaccount, fsr, System.Security.AccessControl.AccessControlType.Allow);

				System.IO.FileInfo fInfo = new FileInfo ( Filename );

				// Now apply this by setting the ACL
				System.Security.AccessControl.FileSecurity fs = fInfo.GetAccessControl ();

				// Set the new ACL
				fs.SetAccessRule (fsar);
				// SetAccessRule replaces the existing Allow rules for that account. The rule has
				// no inheritance flags and applies to this file only.
				fInfo.SetAccessControl (fs);
			}
			catch ( Exception any )
            {
				ErrorService.Log (any );
			}
		}
    }



    // <summary>
    // Format utilities for various common formatting requirements.
    // Separate file format issues.
    // </summary>
    public class PersistentFormat
    {
		// ----------------------------------------------------------
		// <summary>
		// Read a quantity that was placed
		// in user and machine readable text files.
		// The Invariant info, which ToString writes, is
		// tried first, then the current culture.
		// 
		// If the value is invalid, then raise an exception.
		// </summary>
		public static float ConvertToSingle( string Value )
        {
			// 'F' is the fixed point single.
			// 'G' is generic
			// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpguide/html/cpconstandardnumericformatstrings.asp
			try
            {
				// The current-culture parse runs only when the invariant parse throws, so "203.2"
				// stays 203.2 where '.' groups thousands. If both fail, the current-culture
				// exception reaches the caller.
				return float.Parse( Value,
                                    System.Globalization.NumberFormatInfo.InvariantInfo );
			}
			catch
            {
				return float.Parse( Value );
			}
		}


		// ----------------------------------------------------------
		// <summary>
		// Describe a quantity so that it can be placed
		// in user and machine readable text files.
		// Note that these calculations need to be consistent
		// across files, microproducts and machines.
		// 
		// Make sure to always use the Invariant info so
		// any decimal converting of integer is correct.
		// </summary>
		public static String ToString( float Value )
        {
			// The invariant format always uses '.' and no grouping, so 1.5f gives "1.5" on every
			// machine.
			return Value.ToString( System.Globalization.NumberFormatInfo.InvariantInfo );
		}


		// ----------------------------------------------------------
		// <summary>
		// Describe a quantity so that it can be placed
		// in user and machine readable text files.
		// Note that these calculations need to be consistent
		// across files, microproducts and machines.
		// 
		// Make sure to always use the Invariant info so
		// any decimal converting of integer is correct.
		// </summary>
		public static String ToString( double Value )
        {
			return Value.ToString( System.Globalization.NumberFormatInfo.InvariantInfo );
		}
	}
}
