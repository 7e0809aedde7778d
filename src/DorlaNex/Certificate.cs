/*
 * Manages a per-machine license certificate file kept under the user's local application data
 * folder, and derives the product's operating mode from it. SetOperatingMode builds a machine ID
 * from the C: volume serial number and reads the first network adapter's ID and DNS name. It then
 * calls LoadDateChecksum, which reads the file, and FindAge, which rebuilds MD5 checksums from the
 * file's creation date, the product and the machine data and compares them with the stored one to
 * set m_Age. SetOperatingMode maps m_Age to the LiveMode and MustRegister flags, which
 * OperatingMode turns into a text label. Register and CallHome contact the registration server
 * through HTTPReg.Post, compare its reply with GenerateInstallChecksum, and then rewrite or delete
 * the file.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace DorlaNex
{
    /// <summary>
    /// Holds the machine identity, the checksums and the server settings in fields shared by the
    /// load, age, register and save steps. SetOperatingMode must run first, because it sets
    /// m_MachineID, m_NetworkID and m_UID for Register and CallHome.
    /// </summary>
    public class Certificate
    {
        /// <summary>
        /// Win32 volume query. SetOperatingMode uses only the serial number it returns for the C:
        /// drive.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern bool GetVolumeInformation(string Volume,
            StringBuilder VolumeName, uint VolumeNameSize, out uint SerialNumber,
            out uint SerialNumberLength, out uint flags, StringBuilder fs, uint fs_size);

        /// <summary>
        /// The product name is part of every checksum input, and of the certificate folder and file
        /// name.
        /// </summary>
        public string m_sProductName;
        public string m_sRegProductVersion;
        /// <summary>
        /// The constructor keeps only the first three characters of the version here, for checksums
        /// and paths. m_sRegProductVersion keeps the full string, which Register sends as VID.
        /// </summary>
        public string m_sProductVersion;
        public string m_sProductID;
        public string m_ClientID;
        /// <summary>
        /// Expected content is two 32-character lowercase hex MD5 strings joined into 64
        /// characters. LoadDateChecksum reads it from the first 128 bytes of the file.
        /// </summary>
        public string m_DateChecksum;
        public string m_InstallChecksum;
        public string m_NetworkID;
        public string m_DNSName;
        public string m_MachineID;
        /// <summary>
        /// MD5 hex of the network ID, set by LoadDateChecksum. It stays empty until then.
        /// </summary>
        public string m_UID;
        /// <summary>
        /// The demo license value. It is appended to the demo checksum input, and Register and
        /// CallHome compare it case-insensitively with the license ID.
        /// </summary>
        public string m_sDemoValue;
        public string m_sVersion;

        /// <summary>
        /// Ticks read from the certificate file. CallHome measures the age of failed contact
        /// attempts from this time.
        /// </summary>
        private DateTime cert_time;
        /// <summary>
        /// Count of failed server contacts, stored as two digits. CallHome compares it with 20.
        /// </summary>
        private int cert_count;
        /// <summary>
        /// The license, server, port, page and post are read from the file so that CallHome can
        /// repeat the registration request.
        /// </summary>
        public string cert_license;
        public string cert_server;
        public string cert_port;
        public string cert_page;
        public string cert_post;
        /// <summary>
        /// Set at construction. OperatingMode reports a demo as EXPIRED once 120 minutes have
        /// passed since then.
        /// </summary>
        protected DateTime sessionStart;

        /// <summary>
        /// Positive values are days. NOAGE, EXPIREDAGE, DEMOCERT and SPECIALAGE are markers stored
        /// in m_Age. The switch in SetOperatingMode repeats their values as literals, so the two
        /// must stay in step.
        /// </summary>
        public static int YOUNGAGE = 7; //days
        public static int OLDAGE = 30; //days
        public static int NOAGE = -1; //days
        public static int EXPIREDAGE = -2; //days
        public static int DEMOCERT = -3; //days
        public static int SPECIALAGE = 50; //days

        /// <summary>
        /// Starts at 0. FindAge sets it, a successful save sets it to 1, and LoadDateChecksum sets
        /// NOAGE when the file can't be read.
        /// </summary>
        private int m_Age;
        private bool m_MustRegister;
        private bool m_LiveMode;
        protected bool m_DemoType;
        /// <summary>
        /// Stays true until a UID is read from the file. It chooses whether FindAge hashes the
        /// network ID or the UID, and whether FindAge rewrites the file after a match.
        /// </summary>
        private bool m_UpdateRegistrationCertificate;

        /// <summary>
        /// FindAge treats the certificate as expired when these two times differ by more than 5
        /// seconds.
        /// </summary>
        public DateTime CertFileCreationDate { get; set; }
        public DateTime CertFileModDate { get; set; }

        /// <summary>
        /// sProductVersion needs at least three characters, or Substring throws. A new instance
        /// starts as must-register and not live.
        /// </summary>
        public Certificate(string sProductName, string sProductVersion, string sProductID, string sDemoValue)
        {
            m_sProductVersion = sProductVersion.Substring(0, 3);
            m_sProductName = sProductName;
            m_sRegProductVersion = sProductVersion;
            m_sProductID = sProductID;
            m_sDemoValue = sDemoValue;
            m_UID = "";

            m_MustRegister = true;
            m_LiveMode = false;
            m_UpdateRegistrationCertificate = true;
            m_Age = 0;

            sessionStart = DateTime.Now;
        }

        //Destructor
        ~Certificate()
        {
        }

        public bool LiveMode { get { return m_LiveMode; } set { m_LiveMode = value; } }
        public bool MustRegister { get { return m_MustRegister; } set { m_MustRegister = value; } }
        public string InstallChecksum { get { return m_InstallChecksum; } }
        /// <summary>
        /// Exposes the raw m_Age, including the negative markers and SPECIALAGE.
        /// </summary>
        public int CertAge { get { return m_Age; } }

        /// <summary>
        /// Returns LIVE whenever live mode is set. Otherwise, must-register gives EXPIRED for
        /// EXPIREDAGE and UNREGISTERED for any other age. Without must-register the result is DEMO
        /// until the session expires.
        /// </summary>
        public string OperatingMode
        {
            get
            {
                string mode;
                if (m_LiveMode)
                    mode = "LIVE";
                else
                {
                    if (m_MustRegister)
                    {
                        if (CertAge == EXPIREDAGE)
                            mode = "EXPIRED";
                        else
                            mode = "UNREGISTERED";
                    }
                    else
                    {
                        DateTime dt2 = DateTime.Now;
                        // For example, 121 minutes after construction this yields EXPIRED even
                        // when the certificate is a valid demo.
                        if ((dt2 - sessionStart).TotalMinutes > 120 || CertAge == EXPIREDAGE)
                            mode = "EXPIRED";
                        else
                            mode = "DEMO";
                    }
                }
                return (mode);
            }
        }

        //
        // FindAge
        //  Checks up to 30 day aged certificate. Compares the creation and
        // modification dates of the certificate file. If they differ, the
        // certificate is marked expired (Age = -2)
        //
        // Marks the demo number in the certificate if it is used.

        public void FindAge(string strMachineID, string strNetworkID)
        {
            // No certificate file was read, so the age stays NOAGE.
            if (m_Age == NOAGE)
                return;

            // LoadDateChecksum and SaveCertificate set the modification date close to the creation
            // date, so a difference beyond 5 seconds marks the file as expired.
            TimeSpan ts = CertFileModDate - CertFileCreationDate;
            if (Math.Abs(ts.TotalSeconds) > 5)
            {
                m_Age = EXPIREDAGE;
                return;
            }

            // Build the string we will use to find the 'date', MID and
            // DNS host name checksum
            string strDateString;
            string strTest = m_sProductName;
            strTest += m_sProductVersion;
            strTest += strMachineID;

            string strChecksum;
            string strAuthCode;

            // Month, day and year are joined without separators or padding. For example, month 12,
            // day 5 and a four-digit year give "125" followed by the year digits.
            strDateString = CertFileCreationDate.Month.ToString() + CertFileCreationDate.Day.ToString() + CertFileCreationDate.Year.ToString();
            string.Concat("FindAge Date = ", strDateString);


            // Calcualte the checksum for the length of the trial period
            strAuthCode = strDateString + m_sProductName + m_sProductVersion + strMachineID;
            // First half of the expected checksum: MD5 of date, name, version and machine ID.
            strChecksum = GetMD5(strAuthCode);

            // Calculate two parts of the checksum, the MD5(expDate, MID, DNS)
            // and MD5(expDate, UID) where UID and DNS are interchangeable, depending
            // on whether this is registered or not
            strAuthCode += strDateString;
            // The second half hashes the first input extended by the date again, plus either the
            // network ID (before a UID is on file) or the UID.
            if (m_UpdateRegistrationCertificate)
                strAuthCode += strNetworkID;
            else
                strAuthCode += m_UID;
            // A full match of both halves marks a regular registered certificate, with age 1.
            strChecksum += GetMD5(strAuthCode);

            // See if the checksum of the Age is still valid before we calculate age
            if (m_DateChecksum.Equals(strChecksum))
                m_Age = 1;
            else
            {
                // See if this is demo, will have a marked demo number and need different calculation
                strAuthCode = strDateString + m_sProductName + m_sProductVersion + strMachineID;

                // Demo form: the same two hashes, except that the second input also ends with the
                // demo value.
                strChecksum = GetMD5(strAuthCode);

                strAuthCode += strDateString;
                if (m_UpdateRegistrationCertificate)
                    strAuthCode += strNetworkID;
                else
                    strAuthCode += m_UID;
                strAuthCode += m_sDemoValue;

                strChecksum += GetMD5(strAuthCode);

                if (m_DateChecksum.Equals(strChecksum))
                {
                    // Demo checksum matches, test what days old it is
                    DateTime dt2 = DateTime.Now;
                    // Whole days since the file was created. Anything over OLDAGE (30) becomes
                    // EXPIREDAGE, and any lower value becomes DEMOCERT, whatever the exact count.
                    TimeSpan aged = new TimeSpan(dt2.Ticks - CertFileCreationDate.Ticks);
                    m_Age = aged.Days;

                    if (m_Age > OLDAGE)
                    {
                        m_Age = EXPIREDAGE; /* invalid */
                    }
                    else
                    {
                        m_Age = DEMOCERT; /* demo */
                    }
                }
                else
                {
                    // Validate if this was a SPECIAL setup
                    strAuthCode = "1221970" + m_sProductName + m_sProductVersion + strMachineID;
                    // Third form: a fixed string replaces the date in both inputs. A match gives
                    // SPECIALAGE, and no match at all gives EXPIREDAGE.
                    strChecksum = GetMD5(strAuthCode);

                    strAuthCode += "1221970";
                    if (m_UpdateRegistrationCertificate)
                        strAuthCode += strNetworkID;
                    else
                        strAuthCode += m_UID;
                    strChecksum += GetMD5(strAuthCode);

                    /* see if we validate Special number */
                    if (m_DateChecksum.Equals(strChecksum))
                    {
                        m_Age = SPECIALAGE;
                    }
                    else
                        m_Age = EXPIREDAGE; /* invalid */
                }
            }

            // While no UID has been read from the file, a regular or demo match rewrites the
            // certificate. The regular case passes an empty end string and the demo case passes
            // the demo value.
            if (m_UpdateRegistrationCertificate)
            {
                if (m_Age == 1)
                {
                    SaveCertificate(strMachineID, m_UID, "");
                }
                else
                {
                    if (m_Age == DEMOCERT)
                    {
                        SaveCertificate(strMachineID, m_UID, m_sDemoValue);
                    }
                }
            }

        }

        /// <summary>
        /// MD5 of LID, MID, NID, the product ID and today's UTC date string. Because the date is
        /// part of the input, the result changes when the UTC date changes.
        /// </summary>
        public string GenerateInstallChecksum(string MID, string NID, string LID)
        {
            string sCheck = "";
            string strLicenseID;
            string tempString = "";

            strLicenseID = LID + MID + NID + m_sProductID;

            GetDaysoldString(0, ref tempString, true);
            strLicenseID += tempString;

            sCheck = GetMD5(strLicenseID);

            return (sCheck);

        } // GenerateInstallChecksum



        //Load
        //
        //Generates the install checksum for the machine, network and license IDs.
        public int Load(string MID, string NID, string LID)
        {
            // Stores the install checksum for later reads through InstallChecksum. It returns 0 in
            // every case.
            m_InstallChecksum = GenerateInstallChecksum(MID, NID, LID);

            return (0);
        }

        //SaveCertificate
        //
        //This method inserts a new 'demo' period into the certificate file.
        // Unmarked certificates simply check the last chechsum (30 day old certificate)
        // to see if it is still valid, and from that we determine if we need to get
        // a new certificate.
        //
        // Saves the certificate file to the local application data 
        // folder as PCINC\productname\version\productname.version.calmetix.
        //
        // The server, port, page, post and LID are saved in the certificate.
        public void SaveCertificate(string MID, string NID, string endString, int count, long time, string server, string port, string page, string post, string LID)
        {
            // Unless the age is SPECIALAGE, this rebuilds m_DateChecksum for today's local date in
            // the same two-part form FindAge checks. An empty endString gives the regular form and
            // the demo value gives the demo form.
            string strPWMD5;
            if (m_Age != SPECIALAGE)
            {
                string datestring = "";

                GetDaysoldString(0, ref datestring, false);

                strPWMD5 = datestring + m_sProductName + m_sProductVersion + MID;
                m_DateChecksum = GetMD5(strPWMD5);

                strPWMD5 = strPWMD5 + datestring + NID + endString;
                m_DateChecksum += GetMD5(strPWMD5);
            }

            // The folder is the product name, then the three-character version, under a fixed
            // subfolder of local application data. LoadDateChecksum and DeleteCert build the same
            // path.
            string strName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            strName += @"\PCINC\" + m_sProductName + "\\" + m_sProductVersion;
            try
            {
                FileStream fp;
                string fileName;
                Directory.CreateDirectory(strName);

                fileName = m_sProductName + "." + m_sProductVersion + ".calmetix";

                // Save in local user's application data folder so all users
                // have access to a registration number. 
                strName = strName + @"\" + fileName;

                // The old file is deleted before File.Create, so a new file is created rather than
                // the existing one being overwritten.
                File.Delete(strName);
                fp = File.Create(strName);

                byte[] buff;
                int buffpos, buffsize;

                System.Text.Encoding encoding = System.Text.Encoding.Unicode;

                // All text is written as UTF-16, two bytes per character. LoadDateChecksum expects
                // 128 bytes of checksum, 64 bytes of UID, 36 bytes of time and 4 bytes of count,
                // then five length-prefixed strings.
                buff = encoding.GetBytes(m_DateChecksum.ToArray());
                buffpos = 0;
                buffsize = 0;
                // Record FORMAT is DATECHECKSUM, UID, time, count, then length-prefixed
                // server, port, page, post and LID
                fp.Write(buff, buffpos, encoding.GetByteCount(m_DateChecksum));

                buff = encoding.GetBytes(m_UID.ToArray());
                fp.Write(buff, buffpos, encoding.GetByteCount(m_UID));

                // Ticks written as decimal digits. Current tick values have 18 digits, which is
                // the 36 bytes LoadDateChecksum reads.
                buff = encoding.GetBytes(time.ToString());
                fp.Write(buff, buffpos, encoding.GetByteCount(time.ToString()));

                // "D2" pads the count to two digits, so a count of 3 is written as "03", which
                // takes 4 bytes.
                buff = encoding.GetBytes(count.ToString("D2"));
                fp.Write(buff, buffpos, encoding.GetByteCount(count.ToString("D2")));

                buffsize = encoding.GetByteCount(server);
                // The byte length is formatted with "D4" and written as an 8-byte prefix. For
                // example, a 4-character server name takes 8 bytes, so the prefix is "0008".
                buff = encoding.GetBytes(buffsize.ToString("D4"));
                fp.Write(buff, buffpos, 8);
                buff = encoding.GetBytes(server);
                fp.Write(buff, buffpos, buffsize);

                buffsize = encoding.GetByteCount(port);
                buff = encoding.GetBytes(buffsize.ToString("D4"));
                fp.Write(buff, buffpos, 8);
                buff = encoding.GetBytes(port);
                fp.Write(buff, buffpos, buffsize);

                buffsize = encoding.GetByteCount(page);
                buff = encoding.GetBytes(buffsize.ToString("D4"));
                fp.Write(buff, buffpos, 8);
                buff = encoding.GetBytes(page);
                fp.Write(buff, buffpos, buffsize);

                buffsize = encoding.GetByteCount(post);
                buff = encoding.GetBytes(buffsize.ToString("D4"));
                fp.Write(buff, buffpos, 8);
                buff = encoding.GetBytes(post);
                fp.Write(buff, buffpos, buffsize);

                buffsize = encoding.GetByteCount(LID);
                buff = encoding.GetBytes(buffsize.ToString("D4"));
                fp.Write(buff, buffpos, 8);
                buff = encoding.GetBytes(LID);
                fp.Write(buff, buffpos, buffsize);

                fp.Close();

                // The modification date is set to now minus (now minus creation), which is the
                // creation time within the gap between the two clock reads. This keeps FindAge's
                // 5-second check passing.
                this.CertFileCreationDate = File.GetCreationTime(strName);

                // This gets us close in file creation and modification times
                TimeSpan ts = DateTime.Now - this.CertFileCreationDate;
                this.CertFileModDate = new DateTime(DateTime.Now.Ticks - ts.Ticks);
                m_Age = 1;
            }
            catch (Exception ex)
            {
                // Exceptions are caught and the message is discarded. When a step fails, m_Age is
                // not set to 1.
                string sMsg = string.Concat("Message: ", ex.Message, "\nSource: ", ex.Source);
            }

        }

        //This method updates the certificate file in the local application data 
        //folder as PCINC\productname\version\productname.version.calmetix.
        // The date checksum, UID and time are saved to the certificate file.
        public void SaveCertificate(string MID, string NID, string newInstallChecksum)
        {
            // Writes only the date checksum, the UID and the current time as text, with no server
            // settings. Unless the age is SPECIALAGE, m_DateChecksum is recomputed for today's
            // local date first.
            string strPWMD5;
            if (m_Age != SPECIALAGE)
            {
                string datestring = "";

                GetDaysoldString(0, ref datestring, false);

                strPWMD5 = datestring + m_sProductName + m_sProductVersion + MID;
                m_DateChecksum = GetMD5(strPWMD5);

                strPWMD5 = strPWMD5 + datestring + NID + newInstallChecksum;
                m_DateChecksum = GetMD5(strPWMD5);
            }

            string strName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            strName += @"\PCINC\" + m_sProductName + "\\" + m_sProductVersion;
            try
            {
                FileStream fp;
                string fileName;
                Directory.CreateDirectory(strName);

                fileName = m_sProductName + "." + m_sProductVersion + ".calmetix";

                // Save in local user's application data folder so all users
                // have access to a registration number.
                strName = strName + @"\" + fileName;

                File.Delete(strName);
                fp = File.Create(strName);

                byte[] buff;
                byte[] buff2;
                int buffpos = 0;

                System.Text.Encoding encoding = System.Text.Encoding.Unicode;

                // Record order is date checksum, then UID, then DateTime.Now as text, all in
                // UTF-16.
                buff = encoding.GetBytes(m_DateChecksum.ToArray());
                buff2 = encoding.GetBytes(m_UID.ToArray());
                // Record FORMAT is DATECHECKSUM, UID, time
                fp.Write(buff, buffpos, encoding.GetByteCount(m_DateChecksum));
                buffpos += m_DateChecksum.Length;
                fp.Write(buff2, buffpos, encoding.GetByteCount(m_UID));
                buffpos += m_UID.Length;
                buff = encoding.GetBytes(DateTime.Now.ToString().ToArray());
                fp.Write(buff, buffpos, encoding.GetByteCount(DateTime.Now.ToString()));

                fp.Close();

                this.CertFileCreationDate = File.GetCreationTime(strName);
                this.CertFileModDate = new DateTime(this.CertFileCreationDate.Ticks - DateTime.Now.Ticks);
                // Reached only when the file was written without an exception, so the age becomes
                // 1 only on success.
                m_Age = 1;
            }
            catch (Exception ex)
            {
                string sMsg = string.Concat("Message: ", ex.Message, "\nSource: ", ex.Source);
            }

        }

        /// <summary>
        /// Sets m_UID from the network ID before reading, so the UID exists even when no file does.
        /// A successful read ends by calling FindAge.
        /// </summary>
        public void LoadDateChecksum(string MID, ref string NID)
        {
            // Generate a Unique ID based on NID
            m_UID = GetMD5(NID);

            // Load the Certificate for this product if there is one
            string strName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            strName += @"\PCINC\" + m_sProductName + @"\" + m_sProductVersion + @"\" + m_sProductName + "." + m_sProductVersion + ".calmetix";

            try
            {
                // FileMode.Open throws when the file is missing. The catch block turns that into
                // NOAGE and skips FindAge.
                using (FileStream file = File.Open(strName, FileMode.Open))
                {
                    System.Text.Encoding encoding = System.Text.Encoding.Unicode;

                    int pos = 0;
                    int size_read = 0;
                    byte[] buff = new byte[1028];
                    byte[] lenbuff = new byte[8];
                    int buflen;

                    // The loop runs once. It lets each short read break out, and any field not yet
                    // reached keeps its previous value.
                    do
                    {
                        // 128 bytes are 64 UTF-16 characters, the two hex MD5 halves.
                        if ((size_read = file.Read(buff, pos, 128)) == 128)
                        {
                            m_DateChecksum = encoding.GetString(buff, 0, size_read);
                            Array.Clear(buff, 0, 1028);
                        } else break;

                        // 64 bytes are 32 characters, one MD5 hex string. Finding a UID in the
                        // file makes FindAge use it and stops FindAge from rewriting the file.
                        if ((size_read = file.Read(buff, pos, 64)) == 64)
                        {
                            m_UID = encoding.GetString(buff, 0, size_read);
                            m_UpdateRegistrationCertificate = false; // We have a UID, no need to update
                            Array.Clear(buff, 0, 1028);
                        } else break;

                        // 36 bytes are 18 digits of ticks. Convert.ToInt64 throws on non-digits,
                        // and the catch block then sets NOAGE.
                        if ((size_read = file.Read(buff, pos, 36)) == 36)
                        {
                            string warn = encoding.GetString(buff, 0, size_read);
                            cert_time = new DateTime(Convert.ToInt64(warn));
                            Array.Clear(buff, 0, 1028);
                        } else break;

                        // Two digits of failure count, 4 bytes.
                        if ((size_read = file.Read(buff, pos, 4)) == 4)
                        {
                            cert_count = Convert.ToInt32(encoding.GetString(buff, 0, size_read));
                            Array.Clear(buff, 0, 1028);
                        } else break;

                        // Each length prefix is 4 digits in 8 bytes and gives the byte count of
                        // the next string. For example, "0012" means 12 bytes, which is 6
                        // characters.
                        if ((size_read = file.Read(lenbuff, pos, 8)) == 8)
                            Array.Clear(buff, 0, 1028);
                        buflen = Convert.ToInt32(encoding.GetString(lenbuff, 0, size_read));
                        if ((size_read = file.Read(buff, pos, buflen)) == buflen)
                        {
                            cert_server = encoding.GetString(buff, 0, size_read);
                            Array.Clear(buff, 0, 1028);
                        } else break;

                        if ((size_read = file.Read(lenbuff, pos, 8)) == 8)
                            Array.Clear(buff, 0, 1028);
                        buflen = Convert.ToInt32(encoding.GetString(lenbuff, 0, size_read));
                        if ((size_read = file.Read(buff, pos, buflen)) == buflen)
                        {
                            cert_port = encoding.GetString(buff, 0, size_read);
                            Array.Clear(buff, 0, 1028);
                        } else break;

                        if ((size_read = file.Read(lenbuff, pos, 8)) == 8)
                            Array.Clear(buff, 0, 1028);
                        buflen = Convert.ToInt32(encoding.GetString(lenbuff, 0, size_read));
                        if ((size_read = file.Read(buff, pos, buflen)) == buflen)
                        {
                            cert_page = encoding.GetString(buff, 0, size_read);
                            Array.Clear(buff, 0, 1028);
                        } else break;

                        if ((size_read = file.Read(lenbuff, pos, 8)) == 8)
                            Array.Clear(buff, 0, 1028);
                        buflen = Convert.ToInt32(encoding.GetString(lenbuff, 0, size_read));
                        if ((size_read = file.Read(buff, pos, buflen)) == buflen)
                        {
                            string temp = encoding.GetString(buff, 0, size_read);
                            // Register's post string contains NPI=Active. A stored post without
                            // "NPI" becomes empty, which makes CallHome treat the license as
                            // missing.
                            if (temp.Contains("NPI")) // Do we have a post? Check
                                cert_post = temp;
                            else
                                cert_post = "";
                            Array.Clear(buff, 0, 1028);
                        } else break;

                        if ((size_read = file.Read(lenbuff, pos, 8)) == 8)
                            Array.Clear(buff, 0, 1028);
                        buflen = Convert.ToInt32(encoding.GetString(lenbuff, 0, size_read));
                        if ((size_read = file.Read(buff, pos, buflen)) == buflen)
                        {
                            cert_license = encoding.GetString(buff, 0, size_read);
                            Array.Clear(buff, 0, 1028);
                        } else break;
                    } while (false);
                }

            }
            catch (Exception ex)
            {
                string sMsg = string.Concat("Message: ", ex.Message, "\nSource: ", ex.Source);
                m_Age = NOAGE; //No valid certificate file exists
                return;
            }

            // The same creation and modification date alignment as in SaveCertificate.
            this.CertFileCreationDate = File.GetCreationTime(strName);

            // This gets us close in file creation and modification times
            TimeSpan ts = DateTime.Now - this.CertFileCreationDate;
            this.CertFileModDate = new DateTime(DateTime.Now.Ticks - ts.Ticks);

            // m_UID is passed as the network ID argument, so FindAge's second hash uses the UID in
            // either branch.
            FindAge(MID, m_UID);
        }

        /// <summary>
        /// Sets the machine and network identity, loads and ages the certificate, then sets the
        /// mode flags from the resulting age.
        /// </summary>
        public void SetOperatingMode()
        {
            string path = "C:\\";
            StringBuilder volume_name = new StringBuilder(256);
            StringBuilder file_system_name = new StringBuilder(256);

            uint volSerialNumber;
            uint maximumComponentLength;
            uint fileSystemFlags;

            GetVolumeInformation(path, volume_name, (uint) volume_name.Capacity - 1,
                out volSerialNumber, out maximumComponentLength, out fileSystemFlags,
                file_system_name, (uint) file_system_name.Capacity - 1);

            // The serial number is split into its high and low 16 bits in hex. For example,
            // 0x1A2B3C4D becomes "1A2B-3C4D".
            m_MachineID = string.Format("{0:X4}-{1:X4}", (volSerialNumber >> 16), (volSerialNumber & 0xFFFF));

            // If the adapter lookup fails, no file is loaded and m_Age keeps its earlier value.
            if (GetAdapter(ref m_NetworkID, ref m_DNSName))
            {
                // Check if registration is allow in assembly pair and set the AGE
                // and mode
                LoadDateChecksum(m_MachineID, ref m_NetworkID);
            }

            // Mapping: NOAGE and EXPIREDAGE require registration and are not live. DEMOCERT is
            // neither live nor must-register, so OperatingMode gives DEMO. SPECIALAGE is live but
            // still must-register.
            switch (CertAge)
            {
                case -1: // NOAGE
                    m_MustRegister = true;
                    m_LiveMode = false;
                    break;
                case -2: // EXPIREDAGE
                    m_MustRegister = true;
                    m_LiveMode = false;
                    break;
                case -3: // DEMOCERT
                    m_MustRegister = false;
                    m_LiveMode = false;
                    break;
                case 50: // SPECIALAGE
                    m_MustRegister = true;
                    m_LiveMode = true;
                    break;
                default:

                    // An age up to 7 days is live with no registration needed. Up to 30 days it is
                    // live but must register. Older than that, it is not live.
                    if (CertAge <= YOUNGAGE)
                    {
                        m_MustRegister = false;
                        m_LiveMode = true;
                        break;
                    }
                    else if (CertAge <= OLDAGE)
                    {
                        m_MustRegister = true;
                        m_LiveMode = true;
                        break;
                    }
                    else
                    {
                        m_MustRegister = true;
                        m_LiveMode = false;
                        break;
                    }
            } //switch

        }

        /// <summary>
        /// Uses the first interface in the system list. It returns false on any exception, such as
        /// an empty list, and then leaves both ref values unchanged.
        /// </summary>
        public bool GetAdapter(ref string pInfo, ref string dnsInfo)
        {
            bool bResult = false;

            try
            {
                IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

                string  tempDNS = nics[0].GetIPProperties().DnsSuffix;
                string hostname = computerProperties.HostName;
                string nicName = nics[0].Id;

                // The host name and DNS suffix are joined with a dot, so host "pc1" and suffix
                // "corp" give "pc1.corp".
                dnsInfo = string.Format("{0}.{1}", hostname, tempDNS);
                pInfo = nicName;

                bResult = true;
            }
            catch (Exception)
            {

            }

            return (bResult);
        }

        /// <summary>
        /// Exact, case-sensitive comparison with a freshly generated checksum. GetMD5 produces
        /// lowercase hex, so the server reply must use the same case.
        /// </summary>
        public bool ValidateInstallChecksum(string MID, string NID, string CID, string newString)
        {
            bool bState = false;

            string sCheck = GenerateInstallChecksum(MID, NID, CID);

            if (newString.Equals(sCheck))
                bState = true;

            return (bState);

        } // ValidateInstallChecksum



        /// <summary>
        /// Posts the license to the server when registration is needed. On a valid reply it saves
        /// the full certificate record and updates the mode flags. Error text goes into sResponse,
        /// and a failure returns false.
        /// </summary>
        public bool Register(string sServer, string sPort, string sPage, string sLicenseID, ref string sResponse)
        {
            bool bState = true;
            string strCID;
            string strCompareCID;

            // A pipe at index 0 or no pipe at all leaves the license ID whole. Otherwise the ID is
            // cut from the pipe onward, keeping the pipe; for example, "AB|x1" gives "|x1".
            int firstpipeok = sLicenseID.IndexOf("|", 0);
            if (firstpipeok > 0)
                strCID = sLicenseID.Substring(firstpipeok);
            else
                strCID = sLicenseID;

            strCompareCID = strCID.ToLower();

            string strDText = m_sDemoValue;
            string strDemoCompareCID = strDText.ToLower();

            string strSendCID = strCID;

            // When the ID was cut, the characters after the first pipe are appended after an extra
            // pipe. Digits are copied as they are, and other characters go through the X2 format.
            if (!strCID.Equals(sLicenseID))
            {
                strSendCID += "|";
                for (int i = firstpipeok + 1; i < sLicenseID.Length; i++)
                {
                    if (Char.IsNumber(sLicenseID.ElementAt(i)))
                    {
                        strSendCID = strSendCID + sLicenseID.ElementAt(i);
                    }
                    else
                    {
                        string str = string.Format("{0:X2}", sLicenseID.ElementAt(i));
                        strSendCID += str;
                    }
                }
            }

            // Create the PostInfo string to send to the registration server
            if ((m_MustRegister) || ((m_LiveMode == false) && (strCompareCID != strDemoCompareCID)))
            {
                // HTTPReg.Post appends this query to the page. The NPI=Active marker is what
                // LoadDateChecksum later looks for in the stored post.
                string strPostInfo = string.Format("?MID={0}&LID={1}&NID={2}&PID={3}&DID={4}&VID={5}&UID={6}&NPI=Active", m_MachineID, strSendCID, m_NetworkID, m_sProductID, m_DNSName, m_sRegProductVersion, m_UID);
                string tempResp = "";

                // Post the License and if Confirmed, Register
                if (HTTPReg.Post(sServer, Convert.ToInt32(sPort), sPage, strPostInfo, ref tempResp))
                {
                    // The server reply contains a space only as error text. A valid reply is a hex
                    // checksum with no spaces.
                    if (tempResp.Contains(" ")) //trap for an invalid LID response
                    {
                        if (!m_MustRegister)
                            sResponse = string.Format("-10 Error updating registration information - {0}", tempResp);
                        else
                            sResponse = string.Format("-10 - {0}", tempResp);
                        bState = false;
                    }
                    else if (ValidateInstallChecksum(m_MachineID, m_UID, strSendCID, tempResp))
                    {
                        // A demo license is saved with the demo value so that FindAge recognises
                        // the demo form. Any other license is saved plain and switches live mode
                        // on.
                        if (strCompareCID == strDemoCompareCID)
                        {
                            SaveCertificate(m_MachineID, m_UID, m_sDemoValue, 0, DateTime.Now.Ticks, sServer, sPort, sPage, strPostInfo, sLicenseID);
                        }
                        else
                        {
                            SaveCertificate(m_MachineID, m_UID, "", 0, DateTime.Now.Ticks, sServer, sPort, sPage, strPostInfo, sLicenseID);
                            m_LiveMode = true;
                        }
                        m_MustRegister = false;
                    }
                    else
                    {
                        sResponse = string.Format("-10 Invalid code received from server.\r\nContact Example Software Ltd.\r\n{0}", tempResp);
                        bState = false;
                    }
                }
                else
                {
                    sResponse = string.Format("-10 No contact from server - {0}", tempResp);
                    bState = false;
                }
            }

            // sResponse must not be null on entry, because Replace runs even when no post was
            // made.
            sResponse = sResponse.Replace("\n", "");

            return bState;
        }

        /// <summary>
        /// Repeats the registration using the server, page, post and license read from the
        /// certificate file. It saves, keeps or deletes the certificate depending on the reply or
        /// on repeated failure, and rethrows any exception.
        /// </summary>
        public void CallHome()
        {
            string strCID;
            string strCompareCID;
            try
            {
                if ((cert_license != null) && (cert_page != null) && (cert_port != null) && (cert_post != null))
                    if ((cert_license.Length > 0) && (cert_page.Length > 0) && (cert_port.Length > 0) && (cert_post.Length > 0) && (cert_server.Length > 0))
                    {
                        string strServer = cert_server;
                        string strPort = cert_port;
                        string strPage = cert_page;
                        string strPost = cert_post;
                        string strLicenseID = cert_license;

                        int firstpipeok = strLicenseID.IndexOf("|", 0);
                        if (firstpipeok > 0)
                            strCID = cert_license.Substring(firstpipeok);
                        else
                            strCID = cert_license;
    
                        strCompareCID = strCID.ToLower();

                        string strDText = m_sDemoValue;
                        string strDemoCompareCID = strDText.ToLower();

                        string strSendCID = strCID;

                        if (!strCID.Equals(cert_license))
                        {
                            strSendCID += "|";
                            for (int i = firstpipeok + 1; i < cert_license.Length; i++)
                            {
                                if (Char.IsNumber(strLicenseID.ElementAt(i)))
                                {
                                    strSendCID = strSendCID + strLicenseID.ElementAt(i);
                                }
                                else
                                {
                                    string str = string.Format("{0:X2}", cert_license.ElementAt(i));
                                    strSendCID += str;
                                }
                            }
                        }

                        // Post the License and if Confirmed, Register
                        string strResponse = "";
                        // Sends the post string exactly as it was stored, not rebuilt from the
                        // current identity fields.
                        if (HTTPReg.Post(strServer, Convert.ToInt32(strPort), strPage, strPost, ref strResponse))
                        {
                            if (strResponse.Contains(" ")) //trap for an invalid LID 
                            {
                                // An error reply containing "!!NOT_ALLOWED!!" also deletes the
                                // certificate file. Any error reply turns live mode off and
                                // requires registration.
                                if (strResponse.Contains("!!NOT_ALLOWED!!"))
                                    DeleteCert();
                                m_LiveMode = false;
                                m_MustRegister = true;
                            }
                            else if (ValidateInstallChecksum(m_MachineID, m_UID, strSendCID, strResponse))
                            {
                                // Same demo and non-demo save split as in Register. Each save
                                // resets the failure count to 0 and the time to now.
                                if (strCompareCID == strDemoCompareCID)
                                {
                                    SaveCertificate(m_MachineID, m_UID, m_sDemoValue, 0, DateTime.Now.Ticks, strServer, strPort, strPage, strPost, strLicenseID);
                                    m_LiveMode = false;
                                }
                                else
                                {
                                    SaveCertificate(m_MachineID, m_UID, "", 0, DateTime.Now.Ticks, strServer, strPort, strPage, strPost, strLicenseID);
                                    m_LiveMode = true;
                                }
                                m_MustRegister = false;
                            }
                            else
                            {
                                m_LiveMode = false;
                                m_MustRegister = true;
                            }
                        }
                        else
                        {
                            // The server could not be reached. More than 20 failures, or more than
                            // 7 days since the stored time, deletes the certificate.
                            cert_count++;
                            TimeSpan ts = DateTime.Now - cert_time;
                            if ((cert_count > 20) || (ts.Days > 7))
                            {
                                DeleteCert();
                                m_LiveMode = false;
                                m_MustRegister = true;

                            }
                            else
                            {
                                // Otherwise the certificate is saved again with the raised count
                                // but the old time, so the 7-day window keeps counting from the
                                // last successful contact.
                                if (strCompareCID == strDemoCompareCID)
                                {
                                    SaveCertificate(m_MachineID, m_UID, m_sDemoValue, cert_count, cert_time.Ticks, strServer, strPort, strPage, strPost, strLicenseID);
                                    m_LiveMode = false;
                                }
                                else
                                {
                                    SaveCertificate(m_MachineID, m_UID, "", cert_count, cert_time.Ticks, strServer, strPort, strPage, strPost, strLicenseID);
                                    m_LiveMode = true;
                                }
                                m_MustRegister = false;
                            }
                        }
                    }
                    else
                    {
                        // No License found
                        m_LiveMode = false;
                        m_MustRegister = true;
                    }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so callers see any failure from parsing or saving.
                throw;
            }
        }

        //DeleteCert
        //
        //Remove obsolete certificates that the server will not validate and redo from the parent. 
        //This will resesent the license number to the server on the next calling from callhome.
        //This recreates the CID for the server instead of the original CID that is sent to the
        //system.
        public void DeleteCert()
        {
            // Set the local application data location of the certificate
            if ((m_sProductName.Length > 0) && (m_sProductVersion.Length > 0))
            {
                // Must match the path built in SaveCertificate and LoadDateChecksum, or the wrong
                // file would be removed.
                string strName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                strName += "\\PCINC\\" + m_sProductName + "\\" + m_sProductVersion + "\\" + m_sProductName + "." + m_sProductVersion + ".calmetix";

                try
                {
                    // Delete errors are caught and discarded.
                    File.Delete(strName);
                }
                catch (Exception ex)
                {
                    string sMsg = string.Concat("Message: ", ex.Message, "\nSource: ", ex.Source);
                }

            }
        }

        /// <summary>
        /// Subtracts daysold days from local time, or from UTC when useGMT is true; every call here
        /// passes 0. The format matches FindAge: month, day and year with no padding.
        /// </summary>
        protected void GetDaysoldString(int daysold, ref string datestring, bool useGMT)
        {
            DateTime dt;
            DateTime now;
            if (useGMT)
                now = DateTime.UtcNow;
            else
                now = DateTime.Now;
            dt = now - TimeSpan.FromDays(daysold);
            datestring = dt.Month.ToString() + dt.Day.ToString() + dt.Year.ToString();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input and returns 32 lowercase hex characters, two per
        /// byte.
        /// </summary>
        protected string GetMD5(string input)
        {
            // Step 1, calculate MD5 hash from input
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }

    }
}
