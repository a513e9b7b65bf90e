/*
 * Command-line tool that encrypts a password with AES and writes the result to a text file in the
 * working directory. Main parses -p and -sf, prompts twice for the password when -p is absent, and
 * checks that it is 6 to 32 characters long. It then creates a random 16-byte IV and stores its
 * Base64 form in the ivBase64 field. Next it loads a Base64 key of 16 or 32 bytes from the -sf
 * file, or uses the built-in key when that file does not exist, and calls Encrypt. Encrypt reads
 * ivBase64 back from the instance, so the field must be set before it is called.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using IBM.WMQ;
using static System.DateTime;
public class Rundotnetcred
{
    /// <summary>
    /// Base64 of the IV for the current run; Encrypt appends it to its output, so it must hold the
    /// encoding of the same IV passed to Encrypt.
    /// </summary>
    string ivBase64 = "";
    public const uint rdcRC_USAGE = 268469526u;
    public static void Main(string[] args)
    {
        var self = new Rundotnetcred();
        try
        {
            if (args.Length == 0)
            {
                CommonServices.DisplayMessage(null, rdcRC_USAGE, 32u);
                Console.WriteLine("Usage: <program> -p <plaintext password> -sf <encryption_key file path>");
                Console.WriteLine(" -p : This contains the plain text password that needs to be encrypted ");
                Console.WriteLine(" -sf : This contains the path to the Encryption Key. If not provided, the tool uses a default key ");
                return;
            }

            string plaintextPwd = "";
            string reenterplaintextPwd = "";
            string encryptionKeyFile = "";
            byte[] defaultKey;
            // Each flag consumes the following argument as its value. A flag given as the last
            // argument, or any other token, is reported as unknown and the loop continues; a
            // repeated flag keeps its last value.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-p" && i + 1 < args.Length)
                {
                    plaintextPwd = args[++i]; // Set the value for -p
                }
                else if (args[i] == "-sf" && i + 1 < args.Length)
                {
                    encryptionKeyFile = args[++i]; // Set the value for -sf
                }
                else
                {
                    Console.WriteLine("Unknown flag: " + args[i]);
                    CommonServices.DisplayMessage(null, rdcRC_USAGE, 32u);
                    Console.WriteLine("Usage: <program> -p <plaintext password> -sf <encryption_key file path>");
                    Console.WriteLine(" -p : This contains the plain text password that needs to be encrypted ");
                    Console.WriteLine(" -sf : This contains the path to the Encryption Key. If not provided, the tool uses a default key ");
                }
            }
            // With no -p the password is typed twice with masked input, and a mismatch ends the
            // run before anything is written.
            if (string.IsNullOrEmpty(plaintextPwd))
            {
                Console.WriteLine("Missing value for -p (plaintext). Kindly enter your plain-text password : ");
                plaintextPwd = ReadPassword();
                Console.WriteLine();
                reenterplaintextPwd = ReadPassword();
                Console.WriteLine();
                if (plaintextPwd != reenterplaintextPwd)
                {
                    Console.WriteLine("The passwords doesn't match!");
                    return;
                }

            }
            defaultKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            try
            {
                // Length is counted in UTF-16 characters: "abc12" (5) is rejected, and "abc123"
                // (6) is accepted.
                if (plaintextPwd.Length >= 6 && plaintextPwd.Length <= 32)
                {

                    if (!string.IsNullOrEmpty(plaintextPwd))
                    {

                        byte[] _iv = Generate128BitsOfRandomEntropy();
                        self.ivBase64 = Convert.ToBase64String(_iv);
                        Console.WriteLine("Randomly generated vector(IV) : " + self.ivBase64);
                        // Decoding the Base64 again yields the same 16 bytes as _iv, so the IV
                        // used for encryption matches the IV text written into the output.
                        byte[] iv = System.Convert.FromBase64String(self.ivBase64);

                        // An empty path, from a missing -sf, makes File.Exists return false, which
                        // sends execution to the built-in key branch.
                        if (File.Exists(encryptionKeyFile))
                        {
                            try
                            {
                                int keysize = 0;
                                string key = File.ReadAllText(encryptionKeyFile);
                                // Trimming removes the trailing newline that a key file often has;
                                // without it the length-multiple-of-4 test in IsBase64 would fail.
                                key = key.Trim();
                                if (IsBase64(key))
                                {
                                    Console.WriteLine("Encryption Key: " + key);
                                    keysize = System.Convert.FromBase64String(key).Length;


                                    // The decoded length selects the AES variant: 24 Base64
                                    // characters decode to 16 bytes (AES-128) and 44 decode to 32
                                    // bytes (AES-256). Any other size stops the run without
                                    // writing a file.
                                    if (keysize == 16)
                                    {
                                        Console.WriteLine("Key length: 128-bits, hence AES-128 has been enabled.");
                                    }
                                    else if (keysize == 32)
                                    {
                                        Console.WriteLine("Key length: 256-bits, hence AES-256 has been enabled.");
                                    }
                                    else
                                    {
                                        Console.WriteLine("Please use either a key of sizes : 128-bits or 256-bits respectively.");
                                        return;
                                    }

                                    byte[] keyBytes = System.Convert.FromBase64String(key);

                                    string cipherText = self.Encrypt(plaintextPwd, keyBytes, iv);

                                    string action = "ENCRYPT";
                                    string dtm = DateTime.UtcNow.ToString("yyyyMMdd_HHmmss");
                                    // GetRandomFileName returns an 8.3-style name; with the dot
                                    // removed it has 11 characters, and the first 5 become a short
                                    // tag, giving ENCRYPT_<tag>_yyyyMMdd_HHmmss.txt in the current
                                    // directory.
                                    string randomFileName = Path.GetRandomFileName().Replace(".", "").Substring(0, 5);
                                    File.WriteAllText($"{action}_{randomFileName}_{dtm}.txt", cipherText);
                                    Console.WriteLine("Password has been written into a file.");

                                }
                                else
                                {
                                    Console.WriteLine("The key isn't in a valid format. Use a Base64 encoded Key!");
                                }
                            }
                            catch (IndexOutOfRangeException iex)
                            {
                                Console.WriteLine("An error occurred while reading the file: " + iex.Message);
                            }
                            catch (UnauthorizedAccessException aex)
                            {
                                Console.WriteLine("An error occurred while reading the file: " + aex.Message);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("An unexpected error occured : " + ex.Message);
                            }
                        }
                        else
                        {
                            Console.WriteLine("\n");
                            Console.WriteLine("NO ENCRYPTION KEY FILE HAS BEEN FOUND. Therefore continuing with encryption using a default key.");
                            Console.WriteLine("\n");
                            string cipherText = self.Encrypt(plaintextPwd, defaultKey, iv);

                            string action = "ENCRYPT";
                            var dtm = DateTime.UtcNow;
                            string dtmm = dtm.ToString("yyyyMMdd_HHmmss");
                            string randomFileName = Path.GetRandomFileName().Replace(".", "").Substring(0, 5);
                            File.WriteAllText($"{action}_{randomFileName}_{dtmm}.txt", cipherText);
                            Console.WriteLine("Password has been written into a file.");

                        }
                    }



                }
                else
                {
                    Console.WriteLine("Please add a plain-text password, with a minimum of 6 characters and a maximum of 32 characters.");
                    return;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            Console.ReadLine();
        }
        catch (Exception ex)
        {
            throw;
        }

    }

    /// <summary>
    /// Reads keys without echoing them until Enter and prints one asterisk per accepted character.
    /// Enter and other control keys are never appended, and Backspace on an empty buffer does
    /// nothing.
    /// </summary>
    private static string ReadPassword()
    {
        string password = "";
        ConsoleKeyInfo key;

        do
        {
            key = Console.ReadKey(true);

            if (key.Key == ConsoleKey.Backspace && password.Length > 0)
            {
                password = password.Substring(0, password.Length - 1);
                // Backspace, space, backspace moves the cursor left, blanks the asterisk and
                // leaves the cursor at its position.
                Console.Write("\b \b"); // Erase the asterisk
            }
            else if (!char.IsControl(key.KeyChar))
            {
                password += key.KeyChar;
                Console.Write("*"); // Mask the input
            }
        } while (key.Key != ConsoleKey.Enter);

        return password;
    }


    /// <summary>
    /// Converts each pair of hex digits to one byte, for example "0A1F" becomes {0x0A, 0x1F}. An
    /// odd length throws ArgumentException, and a non-hex pair makes Convert.ToByte throw.
    /// </summary>
    private static byte[] HexStringToByteArray(string hex)
    {
        if (hex.Length % 2 != 0)
            throw new ArgumentException("Hex string must have an even length.");

        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < hex.Length; i += 2)
        {
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        }

        return bytes;
    }

    /// <summary>
    /// Produces the 16-byte IV that AES uses for its 128-bit block.
    /// </summary>
    private static byte[] Generate128BitsOfRandomEntropy()
    {
        var randomBytes = new byte[16]; // 16 Bytes will give us 128 bits.
        // Fill the array with cryptographically secure random bytes.
        RandomNumberGenerator.Create().GetBytes(randomBytes);
        return randomBytes;
    }

    /// <summary>
    /// Encrypts the text with the given key and IV using the Aes defaults (CBC with PKCS7 padding).
    /// It returns "&lt;DOTNET&gt;2!", the Base64 ciphertext, "!" and the instance's ivBase64, in
    /// that order.
    /// </summary>
    public string Encrypt(string plainText, byte[] key, byte[] iv)
    {
        using (Aes aesAlg = Aes.Create())
        {
            aesAlg.Key = key;
            aesAlg.IV = iv;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msEncrypt = new MemoryStream())
            using (StreamWriter swEncrypt = new StreamWriter(new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)))
            {
                swEncrypt.Write(plainText);
                // Closing the writer also closes the CryptoStream, which writes the final padded
                // block. Reading msEncrypt before this would miss that block; ToArray still works
                // on a closed MemoryStream.
                swEncrypt.Close();
                var cipherBase64 = Convert.ToBase64String(msEncrypt.ToArray());
                return "<DOTNET>2!" + cipherBase64 + "!" + ivBase64;
            }
        }
    }
    /// <summary>
    /// Accepts only non-empty strings whose length is a multiple of 4 and that contain only Base64
    /// alphabet characters. A trial decode then rejects misplaced padding, such as "ab=c", which
    /// passes the earlier checks.
    /// </summary>
    static bool IsBase64(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return false;
        }

        // Base64 strings' lengths are always multiples of 4
        if (input.Length % 4 != 0)
        {
            return false;
        }

        // Check if the string contains valid Base64 characters
        foreach (char c in input)
        {
            if (!((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/' || c == '='))
            {
                return false;
            }
        }

        try
        {
            // Attempt to decode
            byte[] data = Convert.FromBase64String(input);
            return true;
        }
        catch
        {
            return false; // Any failure in decoding indicates an invalid format
        }
    }
    /// <summary>
    /// Returns true only for a non-empty string made entirely of 0-9, A-F or a-f; it does not check
    /// for an even length, so "ABC" passes here but HexStringToByteArray rejects it.
    /// </summary>
    static bool IsHexadecimal(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return false;
        }

        foreach (char c in input)
        {
            if (!(c >= '0' && c <= '9') && !(c >= 'A' && c <= 'F') && !(c >= 'a' && c <= 'f'))
            {
                return false;
            }
        }

        return true;
    }

}
