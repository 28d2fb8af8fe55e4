using System;
using System.IO;
using System.Text;
using System.Net.Mail;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;

public class Registration{
    string[] Keys { get { return Settings.Keys; } }

    internal bool Licensed(string dbnamehash64, string shouldbe)
    {
        if (Encrypt(dbnamehash64, Keys[0]) == shouldbe) return true;
        return false;
    }

    internal string Encrypt(string clearText, string PKey)
    {
        byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
        PasswordDeriveBytes pdb = new PasswordDeriveBytes(PKey,
       new byte[] { 0x50, 0x4c, 0x41, 0x43, 0x45, 0x48, 0x4f, 0x4c,
                                 0x44, 0x45, 0x52, 0x30, 0x31});
        byte[] encryptedData = Encrypt(clearBytes,
                                 pdb.GetBytes(32), pdb.GetBytes(16));

        return Convert.ToBase64String(encryptedData);
    }

    private byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
    {
        MemoryStream ms = new MemoryStream();
        Rijndael alg = Rijndael.Create();
        alg.Key = Key;
        alg.IV = IV;
        CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
        cs.Write(clearData, 0, clearData.Length);
        cs.Close();
        byte[] encryptedData = ms.ToArray();
        return encryptedData;
    }

    internal string Decrypt(string cipherText,string PKey)
    {
        byte[] cipherBytes = Convert.FromBase64String(cipherText);
        PasswordDeriveBytes pdb = new PasswordDeriveBytes(PKey,
           new byte[] { 0x50, 0x4c, 0x41, 0x43, 0x45, 0x48, 0x4f, 0x4c,
                                     0x44, 0x45, 0x52, 0x30, 0x31});
        byte[] decryptedData = Decrypt(cipherBytes,
                 pdb.GetBytes(32), pdb.GetBytes(16));

        return System.Text.Encoding.Unicode.GetString(decryptedData);
    }

    private byte[] Decrypt(byte[] cipherData,byte[] Key, byte[] IV)
    {
        MemoryStream ms = new MemoryStream();
        Rijndael alg = Rijndael.Create();
        alg.Key = Key;
        alg.IV = IV;
        CryptoStream cs = new CryptoStream(ms, 
            alg.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(cipherData, 0, cipherData.Length);
        cs.Close();
        byte[] decryptedData = ms.ToArray();
        return decryptedData;
    }

    public string InstallCode{
        get{
            StringBuilder sb = new StringBuilder(Settings.DatabaseName.ToLower());
            Byte[] temp = System.Text.Encoding.ASCII.GetBytes(sb.ToString());
            HashAlgorithm sha = HashAlgorithm.Create();
            Byte[] hash = sha.ComputeHash(temp);
            //encode the hash to base 64
            ToBase64Transform b64 = new ToBase64Transform();
            int b64Chars = (int)Math.Ceiling(Convert.ToDouble(hash.Length / b64.InputBlockSize));
            Byte[] encodedOut = new Byte[b64Chars * b64.OutputBlockSize];
            for (int i = 0; i < b64Chars; i++)
            {
                b64.TransformBlock(hash, i * b64.InputBlockSize, b64.InputBlockSize, encodedOut, i * b64.OutputBlockSize);
            }
            //convert bytes to string
            string s = System.Text.Encoding.ASCII.GetString(encodedOut);
            return s;
        }
    }
}
