/*
 * Holds one patient's demographic fields as strings and converts them to and from a
 * password-encrypted XML element. Encrypt writes a check value followed by the ID, name, birthday,
 * sex, weight and age, each passed through PasswordEncoder.StrEncryptBase64 with the same
 * password. Decrypt reads them back and uses the check value to reject a wrong password. Both
 * methods must agree on the element names. The kana, roma and kanji names and every Safe* field
 * except SafePatientID are not carried through them.
 */
using System;

namespace Mivotix.Dicom.View
{
	/// <summary>
	/// DcmDataPatient の概要の説明です。
	/// </summary>
	public class DcmDataPatient
	{
		public string PatientID="";
		public string PatientName="";
		public string PatientSex="";
		public string PatientAge="";
		public string PatientBirthday="";
		public string PatientWeight="";
		public string NameKana="";
		public string NameRoma="";
		public string NameKanji="";
		public string SafePatientID="";
		public string SafePatientName="";
		public string SafePatientBirthday="";
		public string SafePatientSex="";
		public string SafePatientAge="";
		public string SafePatientWeight="";

		/// <summary>
		/// Known plaintext that is encrypted into the pwc element; Decrypt compares the decrypted
		/// pwc against this field's current value, so the writer and the reader must hold the same
		/// string.
		/// </summary>
		public string PasswordCheck="PasswordCheck";

		public DcmData.DcmMode dcmMode = DcmData.DcmMode.LOCAL_IMAGES;

		#region Encrypy

		/// <summary>
		/// Returns a new, unattached patient element created from xmlDoc, and the caller must
		/// append it. pwc is written first so that Decrypt meets it before any data element in
		/// document order.
		/// </summary>
		public System.Xml.XmlElement Encrypt(string password , System.Xml.XmlDocument xmlDoc)
		{ 
			System.Xml.XmlElement story = xmlDoc.CreateElement("patient"); 
 
			System.Xml.XmlElement xmlE; 

			xmlE = xmlDoc.CreateElement("pwc"); 
			xmlE.InnerText=Mivotix.Security.PasswordEncoder.StrEncryptBase64(PasswordCheck,password);
			story.AppendChild(xmlE); 

			xmlE = xmlDoc.CreateElement("sid"); 
			xmlE.InnerText=Mivotix.Security.PasswordEncoder.StrEncryptBase64(SafePatientID,password);
			story.AppendChild(xmlE); 

			xmlE = xmlDoc.CreateElement("id"); 
			xmlE.InnerText=Mivotix.Security.PasswordEncoder.StrEncryptBase64(PatientID,password);
			story.AppendChild(xmlE); 
				
			xmlE = xmlDoc.CreateElement("name"); 
			xmlE.InnerText=Mivotix.Security.PasswordEncoder.StrEncryptBase64(PatientName,password);
			story.AppendChild(xmlE); 

			xmlE = xmlDoc.CreateElement("birthday"); 
			xmlE.InnerText=Mivotix.Security.PasswordEncoder.StrEncryptBase64(PatientBirthday,password);
			story.AppendChild(xmlE); 

			xmlE = xmlDoc.CreateElement("sex"); 
			xmlE.InnerText=Mivotix.Security.PasswordEncoder.StrEncryptBase64(PatientSex,password);
			story.AppendChild(xmlE); 

			xmlE = xmlDoc.CreateElement("weight"); 
			xmlE.InnerText=Mivotix.Security.PasswordEncoder.StrEncryptBase64(PatientWeight,password);
			story.AppendChild(xmlE); 

			xmlE = xmlDoc.CreateElement("age"); 
			xmlE.InnerText=Mivotix.Security.PasswordEncoder.StrEncryptBase64(PatientAge,password);
			story.AppendChild(xmlE); 
			return story;
		} 
 
		/// <summary>
		/// Walks the children in document order and overwrites one field for each recognized
		/// element name; unknown names are skipped. Returns false as soon as the decrypted pwc
		/// differs from PasswordCheck, and true otherwise, including when no pwc child exists at
		/// all. Fields decrypted before a mismatching pwc stay overwritten, which cannot happen
		/// with the order Encrypt writes.
		/// </summary>
		public bool Decrypt(string password, System.Xml.XmlNode xmlPatient )
		{ 

			foreach (System.Xml.XmlNode xmlNode in xmlPatient.ChildNodes)
			{
				if (xmlNode.Name.Equals("pwc"))
				{
					string tmpPasswordCheck=Mivotix.Security.PasswordEncoder.StrDecryptBase64(xmlNode.InnerText,password);
					if (!tmpPasswordCheck.Equals(PasswordCheck))
					{
						return false;
					}				
				}
				
				if (xmlNode.Name.Equals("sid"))
				{
					SafePatientID = Mivotix.Security.PasswordEncoder.StrDecryptBase64(xmlNode.InnerText,password);
				}
				if (xmlNode.Name.Equals("id"))
				{
					PatientID = Mivotix.Security.PasswordEncoder.StrDecryptBase64(xmlNode.InnerText,password);
				}
				if (xmlNode.Name.Equals("name"))
				{
					PatientName = Mivotix.Security.PasswordEncoder.StrDecryptBase64(xmlNode.InnerText,password);
				}
				if (xmlNode.Name.Equals("birthday"))
				{
					PatientBirthday = Mivotix.Security.PasswordEncoder.StrDecryptBase64(xmlNode.InnerText,password);
				}
				if (xmlNode.Name.Equals("sex"))
				{
					PatientSex = Mivotix.Security.PasswordEncoder.StrDecryptBase64(xmlNode.InnerText,password);
				}
				if (xmlNode.Name.Equals("weight"))
				{
					PatientWeight = Mivotix.Security.PasswordEncoder.StrDecryptBase64(xmlNode.InnerText,password);
				}
				if (xmlNode.Name.Equals("age"))
				{
					PatientAge = Mivotix.Security.PasswordEncoder.StrDecryptBase64(xmlNode.InnerText,password);
				}		
			}			

			return true;
		} 


		#endregion

	}
}
