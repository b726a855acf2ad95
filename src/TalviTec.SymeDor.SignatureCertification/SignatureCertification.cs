using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates; 
using System.Xml;

namespace TalviTec.SymeDor.SignatureCertification
{
	class SignatureCertification
	{
        private static int Main(String[] args)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(args[0]);
                RSACryptoServiceProvider key =
                    (RSACryptoServiceProvider)cert.PublicKey.Key;
                //Open the XML doc 
                XmlDocument Doc = new XmlDocument();
                // Whitespace is kept because it is part of the verified bytes.
                Doc.PreserveWhitespace = true;
                Doc.XmlResolver = null;
                Doc.Load(args[1]);
                return VerifyXmlEx(Doc, key);
            }
            catch (Exception)
            {
                // Any failure, including missing arguments, unreadable files or a non-RSA key,
                // ends as -1.
                return -1;
            }
        }

		/// <summary>
		/// Verify the given xml document and key.
		/// </summary>
		/// <param name="Doc">xml document.</param>
		/// <param name="Key">key</param>
		/// <returns>
		/// 1 : proper signature
		/// 0 : wrong signature
		/// -1: wrong format
		/// </returns>
		///
		public static int VerifyXmlEx(XmlDocument Doc, RSACryptoServiceProvider Key)
		{
			if (Doc == null)
			{
				throw new ArgumentException("Doc");
			}

			if (Key == null)
			{
				throw new ArgumentException("Key");
			}

			try
			{
				// Retrieve the "signature" element at the end of the document.
				XmlElement signatureElement = (XmlElement)Doc.DocumentElement.LastChild;
				if (signatureElement.Name != "signature")
				{
					throw new CryptographicException("Verification failed: No signature was found in the document.");
				}
				
				XmlElement valueElement = (XmlElement)signatureElement.FirstChild;
				if (valueElement.Name != "value")
				{
					throw new CryptographicException("Verification failed: No value was found in the document.");
				}
				byte[] signature = Convert.FromBase64String(valueElement.InnerText);

				XmlDocument DocCopy = new XmlDocument();
				DocCopy.PreserveWhitespace = true;
				DocCopy.XmlResolver = null;
				// Work on a copy loaded from InnerXml so that removing the signature leaves the
				// caller's document unchanged.
				DocCopy.LoadXml(Doc.InnerXml);
				// Remove signature element
				System.Xml.XmlNode copy = DocCopy.DocumentElement;
				copy.RemoveChild( copy.LastChild );

				// Encode the signed document.
				System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
				// The verified content is the UTF-8 text of the copy without its signature
				// element, so whitespace and serialization must match what the signer hashed.
				byte[] documentBytes = encoding.GetBytes(DocCopy.InnerXml);
				// Verify the hash and return the result.
				bool verified = Key.VerifyData(documentBytes,new SHA1CryptoServiceProvider(), signature);
				return verified ? 1 : 0;
			}
			catch(CryptographicException e)
			{
				Console.WriteLine(e.Message);
				// Only CryptographicException becomes -1 here; a non-element last child or bad
				// Base64 throws to the caller.
				return -1;
			}
		}
	}
}
