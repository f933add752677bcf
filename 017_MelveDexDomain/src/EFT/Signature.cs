/*
 * Holds signature data and its MIME type as strings, which the parameterless constructor sets
 * empty. ToString yields an empty string when either one is null.
 */
using System;

namespace MelveDex.Domain.EFT
{
	public class Signature
	{
		public String SignatureData { get; set; }
		public String MimeType { get; set; }

		public Signature () : this ("", "") {}

		public Signature (String signatureData, String mimeType)
		{
			this.SignatureData = signatureData;
			this.MimeType = mimeType;
		}

		public override string ToString ()
		{
			if (this.SignatureData != null && this.MimeType != null) {
				return String.Format ("[Signature: SignatureData={0}, MimeType={1}]", SignatureData, MimeType);
			} else {
				return String.Empty;
			}
		}
	}
}
