/*
 * Encrypts a string to Base64 text with DES and decrypts it back. Both directions get their
 * algorithm from CryptoAlgorithm, so one password always gives the same key and IV. Encrypt writes
 * the string through a BinaryWriter, which puts its length first, into a CryptoStream over memory.
 * Decrypt reverses this with a BinaryReader, so it reads back only what Encrypt produced with the
 * same password.
 */
using System;

using System.Security.Policy;
using System.Security.Cryptography;
using System.Security.Permissions;

using System.IO;



namespace Obvivia.Reseller.SOLVATEC
{
	public class CryptoSupport
	{
		public CryptoSupport()
		{
		}

		public static string Encrypt( string Input, string Password )
		{
			MemoryStream	memStream = new MemoryStream();
			CryptoStream	cryStream = null;
			BinaryWriter	binWriter = null;

			try 
			{
				SymmetricAlgorithm	cryAlg = CryptoAlgorithm( Password );

				// Set up the encryption objects
				cryStream = new CryptoStream( memStream, cryAlg.CreateEncryptor(), CryptoStreamMode.Write );
				binWriter = new BinaryWriter( cryStream );

				// Write the string to the encrypting stream
				binWriter.Write( Input );
			}
			catch( Exception exError )
			{
				ErrorService.Log( exError );
				throw;
			}
			finally
			{
				// Closing the writer also closes the CryptoStream, which flushes the final padded
				// block into memStream; ToArray still works on the closed MemoryStream afterwards.
				binWriter.Close();
			}

			return Convert.ToBase64String( memStream.ToArray() );
		}

		public static string Decrypt( string Input, string Password )
		{
			// Input that is not valid Base64 throws here, before the try block is entered.
			byte []	aInput = Convert.FromBase64String( Input );

			MemoryStream	memStream = new MemoryStream( aInput );
			CryptoStream	cryStream = null;
			BinaryReader	binReader = null;

			try
			{
				SymmetricAlgorithm	cryAlg = CryptoAlgorithm( Password );

				// Set up the decryption objects
				cryStream = new CryptoStream( memStream, cryAlg.CreateDecryptor(), CryptoStreamMode.Read );
				binReader = new BinaryReader( cryStream );

				// Read the decrypted string from the stream
				string	sRetrieved = binReader.ReadString();

				return sRetrieved;
			}
			finally
			{
				binReader.Close();
			}
		}

		/// <summary>
		/// Derives an 8-byte IV from a fixed seed string and an 8-byte key from Password, each with
		/// its own PasswordDeriveBytes over the same salt, and sets both on a new DES provider,
		/// whose key and block are 8 bytes.
		/// </summary>
		private static SymmetricAlgorithm CryptoAlgorithm( string Password )
		{
			byte[]	aSalt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
			string	sVector = "VECTOR_SEED_PLACEHOLDER";
			int		iVectorLength = 8;
			PasswordDeriveBytes		pdb = new PasswordDeriveBytes( sVector, aSalt );
			byte[]	aVector = pdb.GetBytes( iVectorLength );
			pdb.Reset();

			int		iKeyBytes = 8;
			pdb = new PasswordDeriveBytes( Password, aSalt );
			byte[]	aKey = pdb.GetBytes( iKeyBytes );
			pdb.Reset();

			SymmetricAlgorithm	cryAlg = new DESCryptoServiceProvider();

			cryAlg.Key = aKey;
			cryAlg.IV = aVector;
			return cryAlg;
		}
	}
}
