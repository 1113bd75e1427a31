using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Collections;
using SolvaLix.Gemini.Commons.Entity;
using System.Security.Authentication;

namespace SolvaLix.Gemini.Commons
{
    /// <summary>
    /// Contains methods that are commonly used through out the code.
    /// All methods are declared as static so there is no need to instatiate this class.
    /// </summary>
    public class GeminiHelper
    {
        /// <summary>
        /// Get the Gemini Version Number
        /// </summary>
        public static string GeminiVersion
        {
            // The pre-release label is inserted only when it is not empty, for example "3.6.0
            // Build 12" or "3.6.0 beta Build 12".
            get {
                if (GeminiVersionPreReleaseString.Length > 0)
                {
                    return string.Format("{0} {1} Build {2}", GeminiVersionNumber, GeminiVersionPreReleaseString, GeminiBuildNumber);
                }

                return string.Format("{0} Build {1}", GeminiVersionNumber, GeminiBuildNumber); 
            }
        }

        /// <summary>
        /// Gemini Version Pre Release label
        /// </summary>
        public static string GeminiVersionPreReleaseString
        {
            get { return ""; }
        }

        /// <summary>
        /// Gemini Version Number
        /// </summary>
        public static string GeminiVersionNumber
        {
            get { 
                try
                {
                    // Major.Minor.Build of this assembly; the revision is reported separately as
                    // the build number.
                    return string.Format("{0}.{1}.{2}",
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major,
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor,                    
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build);
                }
                catch
                {
                    // Fallback used if the assembly version cannot be read.
                    return "3.6.0";
                }
            }
        }

        public static string GeminiBuildNumber
        {
            get
            {
                try
                {
                    return string.Format("{0}",
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Revision);
                }
                catch
                {
                    // The fallback returns the version string, not a revision number, so a failure
                    // shows "Build 3.6.0".
                    return "3.6.0";
                }
            }
        }

        #region Encryption

        /// <summary>
        /// I use this to encrypt and decrypt values in the config file
        /// </summary>
        private static string m_strEncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Salt used when deriving keys from passwords
        /// </summary>
        private static readonly byte[] m_abSalt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// The encryption key used by Gemini
        /// </summary>
        public static string EncryptionKey
        {
            // Exposes the shared key used to encrypt and decrypt configuration values.
            get { return m_strEncryptionKey; }
        }


        #endregion Encryption

        #region App Settings management

        /// <summary>
        /// Current Gemini application Settings object.
        /// </summary>
        private static GeminiConfigurationEN m_gceSettings = null;
        /// <summary>
        /// Must be assigned before first use; reading it while unset throws instead of returning
        /// null, so a missing setup step fails loudly.
        /// </summary>
        public static GeminiConfigurationEN ApplicationSettings
        {
            get {
                if (m_gceSettings == null)
                {
                    throw new InvalidDataException("Application setting was not set");
                }

                return m_gceSettings;
            }
            set { m_gceSettings = value; }
        }
        #endregion App Settings management        

        /// <summary>
        /// Converts an IssueEN object into a byte array,
        /// </summary>
        /// <param name="ieData"></param>
        /// <returns></returns>
        public static byte[] GetBytes(IssueEN ieData)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(IssueEN));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, ieData);
                // GetBuffer returns the whole internal buffer, which can be longer than the
                // serialized data and end in zero bytes; ToArray returns only the written
                // length.
                return stream.ToArray();                 
            }       
        }

        /// <summary>
        /// Gets an IssueEN object from a byte array
        /// </summary>
        /// <param name="abData"></param>
        /// <returns></returns>
        public static IssueEN GetIssueEN(byte[] abData)
        {
            using (MemoryStream stream = new MemoryStream(abData))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(IssueEN));
                // DTD processing is prohibited and no resolver is set, so the XML cannot pull in
                // external entities or documents.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    return (IssueEN)serializer.Deserialize(reader);
                }
            }       
        }

        /// <summary>
        /// Returns the string representation of a boolean value i.e YES or NO for Excel display.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ConvertBoolToYesNoString(bool val)
        {
            return (val ? "YES" : "NO");
        }

        /// <summary>
        /// When working with combinable enums, one sometimes needs to check if an enum
        /// individual member is set in the enum variable. This function helps them do that.
        /// It returns true only when all of the flags of iValueToFind are set in iValueToSearch.
        /// Example:
        ///   3 as a binary == 000011
        ///   HasCode(3, 1) returns true, because, 1 was found
        ///   HasCode(3, 3) returns true, because, both 1 and 2 were found
        /// 
        /// </summary>
        /// <param name="iValueToSearch"></param>
        /// <param name="iValueToFind"></param>
        /// <returns></returns>
        public static bool HasCode(int iValueToSearch, int iValueToFind)
        {
            // True only when every bit of iValueToFind is set; a value of 0 to find is always
            // true.
            return ((iValueToSearch & iValueToFind) == iValueToFind);
        }

        /// <summary>
        /// Returns an equivalent text encoding based on a given string.
        /// The strings supported are ASCII, DEFAULT, UNICODE, UTF7 and UTF8
        /// Any other value or when empty, UTF8 encoding is used.
        /// </summary>
        /// <param name="strEncoding"></param>
        /// <returns></returns>
        public static Encoding GetEncoding(string strEncoding)
        {
            // Null and whitespace-only names both fall back to UTF8.
            if (strEncoding==null)
                strEncoding = "";

            strEncoding = strEncoding.Trim();
            if (strEncoding=="")
                strEncoding = "UTF8";

            // Matching is case-insensitive; unknown names also fall back to UTF8.
            strEncoding = strEncoding.ToUpper();
            if (strEncoding=="ASCII")
                return Encoding.ASCII;
            else if (strEncoding == "DEFAULT")
                return Encoding.Default;
            else if (strEncoding == "UNICODE")
                return Encoding.Unicode;
            else if (strEncoding == "UTF7")
                return Encoding.UTF7;
            else if (strEncoding == "UTF8")
                return Encoding.UTF8;
            
            return Encoding.UTF8;
        }

        /// <summary>
        /// A function that removes unwanted spurious and illegal
        /// characters from the given string.
        /// This is the best function when having a sanitizing serialization using xml
        /// </summary>
        /// <param name="text">the input text to be sanitized</param>
        /// <returns>the sanitized version of the input text</returns>
        public static string ReplaceSpurious(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            string result = text;
            // Replaces each control character below space with a space, keeping only line feed and
            // carriage return so line breaks survive; tab is replaced too.
            for (char c = '\0'; c < ' '; c++)
            {
                switch (c)
                {
                    case '\x000A': //new line
                        continue; ;
                    case '\x000D': //carriage return
                        continue;
                }
                result = result.Replace(c, ' ');
            }
            return result;
        }

        /// <summary>
        /// Returns a string with HTML spaces / dots 
        /// used in displaying project tree structures
        /// </summary>
        /// <param name="numberOfSpaces"></param>
        /// <returns></returns>
        public static string GetStringWithSpaces(int numberOfSpaces)
        {
            // The loop runs numberOfSpaces + 1 times, so 0 still yields one pair of middle dots
            // and 2 yields three pairs.
            StringBuilder sb = new StringBuilder((numberOfSpaces * 10) + 1);
            using (StringWriter sw = new StringWriter())
            {
                for (int i = 0; i <= numberOfSpaces; i++)
                {
                    sb.Append("&#183;&#183;");
                }
                // Decoding turns each &#183; entity into a real middle dot, which is the character
                // RemoveNestedDots strips.
                HttpUtility.HtmlDecode(sb.ToString(), sw);
                return sw.ToString();
            }            

        }

        public static string RemoveNestedDots(string s)
        {
            // Strips only leading middle dots added by GetStringWithSpaces; dots inside the text
            // are kept.
            return s.TrimStart(new char[] { '·' });
        }

        /// <summary>
        /// Formated dates returned as string.
        /// If the date is not set or the value is a System.DBNull, then
        /// an empty string is returned.
        /// </summary>
        /// <param name="oDate"></param>
        /// <returns></returns>
        public static string FormatDate(object oDate)
        {
            // DBNull and DateTime.MinValue (year 1) both count as unset and give an empty string;
            // any other non-DateTime value throws on the cast.
            if (oDate == DBNull.Value)
                return string.Empty;

            DateTime dt = (DateTime)oDate;
            // Uses the current culture's short date format.
            if (dt.Year == 1)
                return string.Empty;
            else
                return ((DateTime)oDate).ToShortDateString();
        }

        /// <summary>
        /// Safe method for displaying dates with times in strings.
        /// </summary>
        /// <param name="oDate"></param>
        /// <returns></returns>
        public static string FormatDateTime(object oDate)
        {
            // Same rules as FormatDate, but the full date and time are printed in the current
            // culture.
            if (oDate == DBNull.Value)
                return string.Empty;

            DateTime dt = (DateTime)oDate;
            if (dt.Year == 1)
                return string.Empty;
            else
                return ((DateTime)oDate).ToString();
        }

        /// <summary>
        /// Safe method for converting a string to int.
        /// Returns 0 when the given string cannot be converted to an int.
        /// </summary>
        /// <param name="strValue">The string to convert.</param>
        /// <returns>The integer value. 0 is the string cannot be converted.</returns>
        public static int GetStringASInt(string strValue)
        {
            try
            {
                // Null, empty, out-of-range and non-numeric text all return 0, so 0 cannot be told
                // apart from a failed parse.
                return int.Parse(strValue);
            }
            catch
            {}

            return 0;
        }


        /// <summary>
        /// Converts the value to a long. Returns 0 when it cannot be converted.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static long GetStringAsLong(string value)
        {            
            try
            {
                // Any parse failure returns 0, including null and values beyond the long range.
                return long.Parse(value);
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Safe method for converting a string to bool.
        /// Some strings are handled, like 1 is true. Y or YES is true too.
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static bool GetStringASBool(string strValue)
        {
            if (strValue != null)
            {
                try
                {
                    // bool.Parse handles "TRUE" and "FALSE" in any case; other text falls through
                    // to the shorter forms checked below.
                    strValue = strValue.ToUpper();
                    return bool.Parse(strValue);
                }
                catch
                {
                    // Y, T, 1 and YES count as true after upper-casing; anything else, and null,
                    // gives false.
                    if (strValue == "Y")
                        return true;
                    else if (strValue == "T")
                        return true;
                    else if (strValue == "1")
                        return true;
                    else if (strValue == "YES")
                        return true;
                    else if (strValue == "TRUE")
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A shortcut method which determines whether the Issue Description and comments are entered
        /// as plain text. Returns true (Yes) or false (No) depending on the IssueDescriptionType setting.
        /// </summary>
        /// <returns></returns>
        public static bool TextBoxTypeIsText()
        {
            // Reading ApplicationSettings throws if settings were never assigned; these three
            // checks compare the setting ignoring case.
            if (ApplicationSettings.IssueDescriptionType.ToUpper() == "TEXT")
                return true;
            else
                return false;
        }

        /// <summary>
        /// A shortcut method which determines whether the Issue Description and comments are entered
        /// in the FreeTextBox editor. Returns true (Yes) or false (No) depending on the IssueDescriptionType setting.
        /// </summary>
        /// <returns></returns>
        public static bool TextBoxTypeIsFTB()
        {
            if (ApplicationSettings.IssueDescriptionType.ToUpper() == "FREETEXTBOX")
                return true;
            else
                return false;
        }

        /// <summary>
        /// A shortcut method which determines whether the Issue Description and comments are entered
        /// in the Rich Text Editor. Returns true (Yes) or false (No) depending on the IssueDescriptionType setting.
        /// </summary>
        /// <returns></returns>
        public static bool TextBoxTypeIsRAD()
        {
            if (ApplicationSettings.IssueDescriptionType.ToUpper() == "RICHTEXT")
                return true;
            else
                return false;
        }

        /// <summary>
        /// A function that converts a given string of text. The text can then be stored in the database.
        /// Each line of the given text is wrapped in an HTML paragraph.
        /// </summary>
        /// <param name="strText">Text to be processed.</param>
        /// <param name="bHtmlPost">If true when storing the text, it assumed that the text to be represent Rich Text values.</param>
        /// <returns></returns>
        public static string ProcessText(string strText, bool bHtmlPost)
        {
            StringBuilder sb = new StringBuilder(strText);
            // When the post is not HTML, angle brackets and quotes are escaped so the text shows
            // literally instead of being taken as markup.
            if (!bHtmlPost)
            {
                // Ampersands are not escaped, so an existing entity in plain text is still
                // rendered as that entity.
                sb.Replace("<", "&lt;");
                sb.Replace(">", "&gt;");
                sb.Replace("\"", "&quot;");
            }
            using (StringReader sr = new StringReader(sb.ToString()))
            {
                using (StringWriter sw = new StringWriter())
                {
                    // Each line becomes its own paragraph; the trailing &nbsp; keeps empty lines
                    // from collapsing. Empty input gives an empty string, and null throws at
                    // StringReader.
                    while (sr.Peek() != -1)
                    {
                        string strData = sr.ReadLine();
                        sw.Write(string.Format("<p>{0}&nbsp;</p>", strData));
                    }

                    sr.Close();
                    sw.Close();

                    return sw.GetStringBuilder().ToString();
                }
            }
        }

        /// <summary>
        /// Returns the string name of an enum member in the 
        /// GeminiConstant.ApplicationSettings enumeration.
        /// </summary>
        /// <param name="asSetting"></param>
        /// <returns></returns>
        public static string GetEnumString(GeminiConstant.ApplicationSetting asSetting)
        {
            return Enum.GetName(typeof(GeminiConstant.ApplicationSetting), asSetting);
        }

        /// <summary>
        /// Returns the Description for a member in
        /// a given enum. If this member has no description, the enum name is used
        /// instead
        /// </summary>
        /// <param name="eValue"></param>
        /// <returns></returns>
        public static string GetEnumDescription(Enum eValue)
        {
            // Uses the DescriptionAttribute when present, otherwise the member name; a value with
            // no matching member (such as combined flags) gives a null field and throws.
            FieldInfo fi = eValue.GetType().GetField(eValue.ToString());
            DescriptionAttribute[] attributes = (DescriptionAttribute[])

            fi.GetCustomAttributes(typeof(DescriptionAttribute),false);

            if(attributes.Length > 0)
                return attributes[0].Description;
            else
                return eValue.ToString();
        }

        /// <summary>
        /// Returns the Description for a member specified by strName
        /// in tValue enum. If this member has no description, the member name (strName)
        /// is used instead. 
        /// </summary>             
        public static string GetEnumDescription(Type tValue, string strName)
        {
            // strName must be an exact public member name; otherwise the field is null and the
            // call throws.
            FieldInfo fi = tValue.GetField(strName);
            DescriptionAttribute[] attributes = (DescriptionAttribute[])

            fi.GetCustomAttributes(typeof(DescriptionAttribute),false);

            if(attributes.Length > 0)
                return attributes[0].Description;
            else
                return strName;
            
        }

        /// <summary>
        /// Returns an enum value specified by strDescription. If not found, the value
        /// of strDescription itself is returned.
        /// </summary>
        /// <param name="tValue"></param>
        /// <param name="strDescription"></param>
        /// <returns></returns>
        public static object GetEnumValue(Type tValue, string strDescription)
        {
            // Matches either a description or a member name, returning the first match in
            // declaration order; when nothing matches, the input string itself is returned, so
            // callers get a string instead of an enum value.
            FieldInfo[] fi = tValue.GetFields();
            foreach (FieldInfo f in fi)
            {
                DescriptionAttribute[] attributes = (DescriptionAttribute[]) f.GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes.Length > 0 && attributes[0].Description == strDescription)
                    return f.GetValue(f.Name);
                else if (f.Name == strDescription)
                    return f.GetValue(f.Name);
            }

            return strDescription;
        }

        /// <summary>
        /// Checks to see if a given string is null or empty
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static bool IsNullorEmpty(string strText)
        {
            // Whitespace-only text also counts as empty.
            return ((strText == null) || (strText.Trim() == string.Empty));
        }

        /// <summary>
        /// Gets the product information
        /// </summary>
        /// <returns></returns>
        public static ProductInformation GetProductInformation()
        {
            // Any failure reading the version gives an empty ProductInformation instead of an
            // exception.
            try
            {
                return new ProductInformation()
                {
                    VersionMajor = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major,
                    VersionMinor = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor,
                    VersionRevision = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Revision,
                    VersionBuild = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build,
                    VersionLabel = GeminiVersion,
                    PreReleaseLabel = GeminiVersionPreReleaseString
                };
            }
            catch
            {
                return new ProductInformation();
            }
        }

        /// <summary>
        /// Returns the value of a generic data value with the given key
        /// </summary>
        /// <param name="alGens"></param>
        /// <param name="iKey"></param>
        /// <returns></returns>
        private static string GetGenericValueFromKey(ArrayList alGens, int iKey)
        {
            foreach (GenericEN gEntity in alGens)
            {
                // Every key must be numeric text; a non-numeric key throws at int.Parse. Only the
                // first match is returned, and no match gives an empty string.
                if (int.Parse(gEntity.GenericKey) == iKey)
                    return gEntity.GenericValue;
            }
            return "";
        }

        /// <summary>
        /// Processes a given string as HTML where each line
        /// is wrapped in a paragraph
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string ProcessAsHTML(string strText)
        {
            // Same paragraph wrapping as ProcessText, but with no escaping, so the input is
            // treated as HTML as it stands.
            StringBuilder sb = new StringBuilder(strText);
            using (StringReader sr = new StringReader(sb.ToString()))
            {
                using (StringWriter sw = new StringWriter())
                {
                    while (sr.Peek() != -1)
                    {
                        string strTemp = string.Format("<p>{0}&nbsp;</p>", sr.ReadLine());
                        sw.Write(strTemp);
                    }
                    sr.Close();
                    sw.Close();
                    return sw.GetStringBuilder().ToString();
                }
            }
        }

        #region Reflector.net

        /// <summary>
        /// Encrypts a byte array using AES with the given key and IV.
        /// </summary>
        /// <param name="abClearData">the clear data to encrypt</param>
        /// <param name="abKey">the key used to encrypt the data</param>
        /// <param name="abIV">the initialization vector</param>
        /// <returns>The encrypted data</returns>
        public static byte[] Encrypt(byte[] abClearData, byte[] abKey, byte[] abIV)
        {
            // Ensure encryption memory stream cleans itself before being destroyed
            using (MemoryStream encrypted = new MemoryStream())
            {
                // Ensure algorithm cleans itself before being destroyed
                using (Rijndael rij = Rijndael.Create())
                {
                    // Key must be a valid AES size (32 bytes here for AES-256) and the IV 16
                    // bytes, or the assignment throws.
                    rij.Key = abKey;
                    rij.IV = abIV;

                    // Ensure encryptor cleans itself before being destroyed

                    using (CryptoStream encryptor = new CryptoStream(encrypted, rij.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Encrypt
                        encryptor.Write(abClearData, 0, abClearData.Length);
                        // Closing flushes the final padded block; without it ToArray would miss
                        // the last block.
                        encryptor.Close();

                        // Return result as array
                        return encrypted.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Encrypts a string using AES with the given password.
        /// The string is encoded as Unicode and the result returned as Base64.
        /// </summary>
        /// <param name="strClearText">the clear plaintext string to encrypt</param>
        /// <param name="strPassword">the password used to encrypt the string</param>
        /// <returns>The encrypted string</returns>
        public static string Encrypt(string strClearText, string strPassword)
        {
            byte[] abClearData = Encoding.Unicode.GetBytes(strClearText);
            // The key and IV come one after the other from the same derivation stream, so they
            // must be taken in this order, 32 then 16 bytes, to match Decrypt.
            PasswordDeriveBytes key = new PasswordDeriveBytes(strPassword, m_abSalt);

            // Encrypt the string
            byte[] abEnc = Encrypt(abClearData, key.GetBytes(32), key.GetBytes(16));

            // Unicode (UTF-16) encoding doubles the byte count; Decrypt must decode with the same
            // encoding.
            return Convert.ToBase64String(abEnc);
        }

        /// <summary>
        /// Encrypts a byte array with AES with the given password.
        /// </summary>
        /// <param name="abClearData">the clear data to encrypt</param>
        /// <param name="strPassword">the password used to encrypt the data</param>
        /// <returns>The encrypted data</returns>
        public static byte[] Encrypt(byte[] abClearData, string strPassword)
        {
            // Same derivation order as the string overload, so its output can be decrypted by the
            // byte-array Decrypt.
            PasswordDeriveBytes key = new PasswordDeriveBytes(strPassword, m_abSalt);

            // Encrypt the string
            return Encrypt(abClearData, key.GetBytes(32), key.GetBytes(16));      
        }

        #region EncyptFile
        /// <summary>
        /// Encrypts a file usng AES with the given password.
        /// </summary>
        /// <param name="strFileIn">the file to encrypt</param>
        /// <param name="strFileOut">the output filename</param>
        /// <param name="strPassword">the password to encrypt with</param>
        public static void Encrypt(string strFileIn, string strFileOut, string strPassword)
        {
            using (FileStream fin = new FileStream(strFileIn, FileMode.Open, FileAccess.Read))
            {
                using (FileStream fout = new FileStream(strFileOut, FileMode.Create, FileAccess.Write))
                {
                    PasswordDeriveBytes key = new PasswordDeriveBytes(strPassword, m_abSalt);
                    // Ensure algorithm cleans itself before being destroyed
                    using (Rijndael rij = Rijndael.Create())
                    {
                        // Key then IV from one derivation stream; Decrypt for files must take them
                        // in the same order.
                        rij.Key = key.GetBytes(32);
                        rij.IV = key.GetBytes(16);

                        // Ensure encryptor cleans itself before being destroyed
                        using (CryptoStream encStream = new CryptoStream(fout, rij.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            int iReadData = 4096;
                            byte[] abData = new byte[iReadData];

                            int bytesread;
                            do
                            {
                                // The final read returns 0 and writes nothing, which ends the
                                // loop.
                                bytesread = fin.Read(abData, 0, iReadData);
                                encStream.Write(abData, 0, bytesread);
                            }
                            while (bytesread != 0);

                            // Closing the crypto stream writes the padded final block to the
                            // output file.
                            encStream.Close();
                            fin.Close();

                        }
                    }
                }
            }
        }
        #endregion EncyptFile

        /// <summary>
        /// Decrypts a byte array using AES with the given key and IV
        /// </summary>
        /// <param name="abCipherData"></param>
        /// <param name="abKey"></param>
        /// <param name="abIV"></param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] abCipherData, byte[] abKey, byte[] abIV)
        {
            // Ensure encryption memory stream cleans itself before being destroyed
            using (MemoryStream encrypted = new MemoryStream())
            {
                // Ensure algorithm cleans itself before being destroyed
                using (Rijndael rij = Rijndael.Create())
                {
                    // The key and IV must equal the ones used to encrypt; wrong values or damaged
                    // data throw when the stream is closed.
                    rij.Key = abKey;
                    rij.IV = abIV;

                    // Ensure encryptor cleans itself before being destroyed
                    using (CryptoStream encryptor = new CryptoStream(encrypted, rij.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        // Decrypt
                        encryptor.Write(abCipherData, 0, abCipherData.Length);
                        // Padding is checked and removed on close, so the last block is only
                        // written at this point.
                        encryptor.Close();

                        // Return result as array
                        return encrypted.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts a given Base64 string using AES with the given password.
        /// The result is decoded as Unicode.
        /// </summary>
        /// <param name="strCipherText">Cipher text to decrypt</param>
        /// <param name="strPassword">Password to decrypt the text with</param>
        /// <returns></returns>
        public static string Decrypt(string strCipherText, string strPassword)
        {
            // The input must be valid Base64 or FromBase64String throws.
            byte[] abCipherData = Convert.FromBase64String(strCipherText);
            PasswordDeriveBytes key = new PasswordDeriveBytes(strPassword, m_abSalt);

            // The key and IV are derived in the same order as in Encrypt; this order is required
            // to get the same values back.
            byte[] abEnc = Decrypt(abCipherData, key.GetBytes(32), key.GetBytes(16));

            // Return as unicode
            return Encoding.Unicode.GetString(abEnc);
        }

        /// <summary>
        /// Decrypts a byte array with AES using the given password.
        /// </summary>
        /// <param name="abCipherData">the encrypted data to decrypt</param>
        /// <param name="strPassword">the password used to decrypt the data</param>
        /// <returns>The decrypted data</returns>
        public static byte[] Decrypt(byte[] abCipherData, string strPassword)
        {
            PasswordDeriveBytes key = new PasswordDeriveBytes(strPassword, m_abSalt);
            return Decrypt(abCipherData, key.GetBytes(32), key.GetBytes(16));            
        }

        #region DecryptFile
        /// <summary>
        /// Decrypts a file using AES with the given password.
        /// </summary>
        /// <param name="strFileIn">the file to decrypt</param>
        /// <param name="strFileOut">the output filename</param>
        /// <param name="strPassword">the password to decrypt with</param>
        public static void Decrypt(string strFileIn, string strFileOut, string strPassword)
        {
            using (FileStream fin = new FileStream(strFileIn, FileMode.Open, FileAccess.Read))
            {
                using (FileStream fout = new FileStream(strFileOut, FileMode.Create, FileAccess.Write))
                {
                    PasswordDeriveBytes key = new PasswordDeriveBytes(strPassword, m_abSalt);
                    
                    // Ensure algorithm cleans itself before being destroyed
                    using (Rijndael rij = Rijndael.Create())
                    {
                        // Same order as the file Encrypt: 32 key bytes, then 16 IV bytes.
                        rij.Key = key.GetBytes(32);
                        rij.IV = key.GetBytes(16);

                        // Ensure encryptor cleans itself before being destroyed
                        using (CryptoStream encStream = new CryptoStream(fout, rij.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            int iReadData = 4096;
                            byte[] abData = new byte[iReadData];

                            int bytesread;
                            do
                            {
                                bytesread = fin.Read(abData, 0, iReadData);
                                encStream.Write(abData, 0, bytesread);
                            }
                            while (bytesread != 0);

                            // A wrong password or damaged file usually throws here when the
                            // padding is checked.
                            encStream.Close();
                            fin.Close();

                        }
                    }
                }
            }
        }
        #endregion DecryptFile
        #endregion Reflector.net

        #region Days Left
        /// <summary>
        /// Returns the number of days left
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="duedate"></param>
        /// <returns></returns>
        public static int GetDaysLeft(DateTime startDate, DateTime duedate)
        {
            int iDaysLeft = 0;
            // An unset start date (year 1) always gives 0, whatever the due date is.
            if (startDate.Year != 1)
            {
                // Before the start date, counts the full span from start to due; from the start
                // onward, counts from today. For example, start on 10 Mar and due on 20 Mar,
                // checked on 15 Mar, gives 5.
                if (DateTime.Now.Date <= startDate)
                {
                    TimeSpan tspan = duedate - startDate;
                    // TimeSpan.Days drops part days, so time-of-day parts of the dates can shorten
                    // the count by one.
                    iDaysLeft = tspan.Days;
                }
                else
                {
                    TimeSpan tspanA = duedate - DateTime.Now.Date;
                    iDaysLeft = tspanA.Days;
                }
            }

            return iDaysLeft;
        }

        /// <summary>
        /// Returns the DaysLeft formatted string. This is used so to
        /// reduce digits that hinders screen layout.
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        public static string DaysFormat(int days)
        {
            string retDays = "";
            // Overdue by more than 90 days is shown as ">90", so -120 gives ">90".
            if (days < -90)
            {
                days = 90;
                retDays = ">" + days.ToString();
            }
            else if (days >= -90 && days < 0)
            {
                // Overdue values from -90 to -1 are shown with a plus sign: -5 gives "+5".
                retDays = "+" + days.ToString().Substring(1);
            }
            else
            {
                retDays = days.ToString();
            }
            return retDays;
        }
        #endregion Days Left

    }
}
