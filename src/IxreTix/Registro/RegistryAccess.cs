/*
 * Reads and writes values under SOFTWARE\CARDFIDELI3\CARDFIDELI3 in the local-machine registry.
 * The language getters return a stored culture name, or derive one from the current user's
 * keyboard preload list and store it through SetStringRegistryValueLanguage. The version getter
 * decrypts a stored version and keeps a non-"Demo" value only when the ID reported by Dongle
 * matches the ID stored under "Register2". Version and dongle ID are written RSA-encrypted by
 * encriptar and read back by desencriptar, so both sides must load the same key.
 * cadenaAleatorioINT64 builds a random string of letters.
 */
using System;
using System.Text;
using IxreTix.dongle;


using System.Security.Cryptography;

using Microsoft.Win32;


namespace IxreTix.Registro
{
    public class RegistryAccess
    {


        /// <summary>
        /// The XML RSA key loaded by both encriptar and desencriptar; stored values can be
        /// decrypted only if it includes the private part.
        /// </summary>
        const String claveRSA_XML = "RSA_KEY_XML_PLACEHOLDER";
        const string SOFTWARE_KEY = "SOFTWARE";
        const string COMPANY_NAME = "CARDFIDELI3";
        const string APPLICATION_NAME = "CARDFIDELI3";

        
        /// REGISTRY idioma
        //

        public static string GetStringRegistryValueLanguage(string keyA3M,string defaultValue)
        {
            // OpenSubKey returns null when a key is missing, so each level is checked before going
            // deeper; a missing level skips to the keyboard fallback below.
            RegistryKey sk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(SOFTWARE_KEY, RegistryKeyPermissionCheck.ReadSubTree);
            if (sk != null)
            {
                     // Open a subkey as read-only
                     RegistryKey sk1 = sk.OpenSubKey(COMPANY_NAME, RegistryKeyPermissionCheck.ReadSubTree);
                     // If the RegistrySubKey doesn't exist -> (null)
                     if ( sk1 != null) 
                     {
                         RegistryKey skAppName = sk1.OpenSubKey(APPLICATION_NAME, RegistryKeyPermissionCheck.ReadSubTree);
                         if (skAppName != null)
                         {
                            // Value names are compared exactly and case-sensitively, and the data
                            // of the matching name is returned.
                            string[] valores = skAppName.GetValueNames();
                            foreach(string elemval in valores)
                            {
                                 if (elemval == keyA3M)
                                 {
                                     // The data is cast to string, so it must have been stored as
                                     // a string, as SetStringRegistryValueLanguage does.
                                     return (string)skAppName.GetValue(elemval);
                                 }
                            }
                         }
                     }
                     
            }
            // Only the preload value named "1" is read. Three known values map to es-ES, en-US and
            // fr-FR and are stored for the next call, while any other value returns "en-US"
            // without storing it. defaultValue is returned only when there is no value named "1".
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Keyboard Layout", RegistryKeyPermissionCheck.ReadSubTree).OpenSubKey("preload", RegistryKeyPermissionCheck.ReadSubTree);
            if (regKey != null)
            {
                string[] names = regKey.GetValueNames();
                foreach (string name in names)
                {
                    if (name == "1")
                    {
                        if ((string)regKey.GetValue("1") == "00000c0a")
                        {
                            SetStringRegistryValueLanguage(keyA3M, "es-ES");
                            return "es-ES";
                        }
                        if ((string)regKey.GetValue("1") == "00000409")
                        {
                            SetStringRegistryValueLanguage(keyA3M, "en-US");
                            return "en-US";
                        }
                        if ((string)regKey.GetValue("1") == "0000040c")
                        {
                            SetStringRegistryValueLanguage(keyA3M, "fr-FR");
                            return "fr-FR";
                        }
                        else
                        {
                            return "en-US"; // idioma por defecto ingles
                        }

                    }
                }
            }
            return defaultValue;
        }





        /// <summary>
        /// Uses the same mapping as the fallback in GetStringRegistryValueLanguage, but reads the
        /// preload value named by keyBoard and never checks the stored language first.
        /// </summary>
        public static string GetStringRegistryValueKeyBoardLanguage(string keyA3M, string keyBoard,string defaultValue)
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Keyboard Layout", RegistryKeyPermissionCheck.ReadSubTree).OpenSubKey("preload", RegistryKeyPermissionCheck.ReadSubTree);
            if (regKey != null)
            {
                string[] names = regKey.GetValueNames();
                foreach (string name in names)
                {
                    if (name == keyBoard)
                    {
                        if ((string)regKey.GetValue(keyBoard) == "00000c0a")
                        {
                            SetStringRegistryValueLanguage(keyA3M, "es-ES");
                            return "es-ES";
                        }
                        if ((string)regKey.GetValue(keyBoard) == "00000409")
                        {
                            SetStringRegistryValueLanguage(keyA3M, "en-US");
                            return "en-US";
                        }
                        if ((string)regKey.GetValue(keyBoard) == "0000040c")
                        {
                            SetStringRegistryValueLanguage(keyA3M, "fr-FR");
                            return "fr-FR";
                        }
                        else
                        {
                            return "en-US"; // idioma por defecto ingles
                        }

                    }
                }
            }
            return defaultValue;   
        }

        public static void SetStringRegistryValueLanguage(string key, string stringValue)
        {
            // Opening SOFTWARE for writing under the local-machine hive needs write access to it;
            // CreateSubKey opens an existing key or creates a missing one.
            RegistryKey skLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(SOFTWARE_KEY, RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey SoftwareKey = skLocalMachine.CreateSubKey(COMPANY_NAME, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (SoftwareKey != null)
            {
                // Unlike the version and ID setters, the language is written as a plain string
                // value.
                RegistryKey skAppName = SoftwareKey.CreateSubKey(APPLICATION_NAME);
                if (skAppName != null)
                {
                    skAppName.SetValue(key, stringValue);
                }
            }

        }

        ///// REGISTRY Versiones
        //

        public static string GetStringRegistryValueVersion(string keyA3M)
        {

            // Starting value, returned and stored whenever keyA3M has no stored entry.
            string version = "Demo";
            Dongle Pelriren = new Dongle(); //objeto dongle propio -> nos Devuelve el ID de dongle
            RegistryKey SoftwareKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(SOFTWARE_KEY, RegistryKeyPermissionCheck.ReadSubTree); //abrimos el software_key del registro
            if (SoftwareKey != null)
            {
                RegistryKey sk1 = SoftwareKey.OpenSubKey(COMPANY_NAME, RegistryKeyPermissionCheck.ReadSubTree);
                RegistryKey skAppName = sk1 != null ? sk1.OpenSubKey(APPLICATION_NAME, RegistryKeyPermissionCheck.ReadWriteSubTree) : null;
                if (skAppName != null)
                {
                    string[] valores = skAppName.GetValueNames();
                    foreach (string elemval in valores)
                    {
                        if (elemval == keyA3M)
                        {
                            // The stored data is RSA ciphertext written by
                            // SetStringRegistryValueVersion, so the cast to byte[] requires a
                            // binary value.
                            version = desencriptar((byte[])skAppName.GetValue(elemval));
                            if (version == "Demo")
                            {
                                return version;
                            }
                            else
                            {
                                // A non-Demo version survives only when a dongle is connected and
                                // its ID equals the decrypted "Register2" ID. Any empty or
                                // differing ID yields "Demo" and leaves the registry unchanged.
                                string IdDongleHD = Pelriren.obtenerID(); //LA ID del dongle conectado
                                if (IdDongleHD == "")
                                {
                                    return "Demo";
                                }
                                else
                                {
                                    // "Register2" is the same value name that the fall-through
                                    // path below writes the dongle ID to.
                                    string ID_D = GetStringRegistryValueIdDongle("Register2"); // La id del dongle de nuestro registro
                                    if (ID_D == "")
                                    {
                                        return "Demo";
                                    }
                                    else
                                    {
                                        if (ID_D == IdDongleHD)
                                        {
                                            return version;
                                        }
                                        else
                                        {
                                            return "Demo";
                                        }
                                    }
                                }


                            }

                        }

                    }
                }

            }
            // Reached only when keyA3M has no stored value, since every path inside the loop
            // returns. version is still "Demo" here, so that is what gets stored; a connected
            // dongle's ID is first recorded under "Register2".
            string DongleId = Pelriren.obtenerID();
            if (DongleId == "")
            {
                version = "Demo";
            }
            else
            {
                SetStringRegistryValueIdDongle("Register2", DongleId);
            }

            SetStringRegistryValueVersion(keyA3M, version);
            return version;
        }

        public static void SetStringRegistryValueVersion(string key, string stringValue)
        {
            RegistryKey skLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(SOFTWARE_KEY, RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey SoftwareKey = skLocalMachine.CreateSubKey(COMPANY_NAME, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (SoftwareKey != null)
            {
                RegistryKey skAppName = SoftwareKey.CreateSubKey(APPLICATION_NAME, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (skAppName != null)
                {
                    // Stored as a binary value holding RSA ciphertext, not as text.
                    skAppName.SetValue(key, encriptar(stringValue));
                }
            }
        }


        public static string GetStringRegistryValueIdDongle(string keyA3M)
        {
            RegistryKey SoftwareKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(SOFTWARE_KEY, RegistryKeyPermissionCheck.ReadSubTree);
            if (SoftwareKey != null)
            {
                RegistryKey sk1 = SoftwareKey.OpenSubKey(COMPANY_NAME, RegistryKeyPermissionCheck.ReadSubTree);

                RegistryKey skAppName = sk1 != null ? sk1.OpenSubKey(APPLICATION_NAME, RegistryKeyPermissionCheck.ReadWriteSubTree) : null;
                if (skAppName != null)
                {
                    string[] valores = skAppName.GetValueNames();
                    foreach (string elemval in valores)
                    {
                        if (elemval == keyA3M)
                        {
                            String idD;
                            // Returns the decrypted ID; an empty string comes back when any key
                            // level or the value is missing.
                            idD = desencriptar((byte[])skAppName.GetValue(elemval));
                            if (idD != "")
                            {
                                return idD;
                            }
                            else
                            {
                                return "";
                            }

                        }

                    }
                }

            }

            return "";
        }

        public static void SetStringRegistryValueIdDongle(string key, string stringValue)
        {
            RegistryKey skLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey(SOFTWARE_KEY, RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey SoftwareKey = skLocalMachine.CreateSubKey(COMPANY_NAME, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (SoftwareKey != null)
            {
                RegistryKey skAppName = SoftwareKey.CreateSubKey(APPLICATION_NAME, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (skAppName != null)
                {
                    skAppName.SetValue(key, encriptar(stringValue));

                }

            }
        }





        /////Encriptacion desencriptacion de la version
        private static Byte[] encriptar(String version)
        {
            // Each call builds a new provider and loads the key from claveRSA_XML. Encrypt with
            // false uses PKCS#1 v1.5 padding, which limits input to the key size in bytes minus
            // 11. The text is converted with Encoding.Default, so desencriptar must run under the
            // same default encoding to get the string back.
            System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
            rsa.FromXmlString(claveRSA_XML);
            byte[] bufferEncriptar = rsa.Encrypt(Encoding.Default.GetBytes(version), false);
            return bufferEncriptar;
        }

        private static String desencriptar(byte[] bufferKey)
        {

            System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
            rsa.FromXmlString(claveRSA_XML);
            // Expects the same PKCS#1 v1.5 padding used by encriptar, and throws
            // CryptographicException when the bytes don't decrypt with this key.
            byte[] bufferDesEncriptar = rsa.Decrypt(bufferKey, false);
            string versionDecifrado = Encoding.Default.GetString(bufferDesEncriptar);
            return versionDecifrado;
        }


        /// <summary>
        /// Returns 18 characters, each picked from the 52 ASCII letters.
        /// </summary>
        public static string cadenaAleatorioINT64(int semilla)
        {
            string cadenaFija = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            string nuevaCadena = "";
            // The seed is the current millisecond (0 to 999) times semilla. For example, semilla 3
            // at millisecond 250 gives seed 750, while semilla 0 always gives seed 0, and an equal
            // seed repeats the same string.
            Random Casualidad = new Random(System.DateTime.Now.Millisecond * semilla);

            for (int i = 0; i < 18; i++)
            {

                nuevaCadena += cadenaFija[Casualidad.Next(0, cadenaFija.Length)];

            }
            return nuevaCadena;
        }
    }

}
