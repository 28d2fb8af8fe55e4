/*
 * Supplies Keys, an array made by decrypting the stored Identifier string on each read and
 * splitting the result at every '|' character.
 */
using System;
using System.Security.Cryptography;
using System.Web;

public static class Statics
{
    private static string Identifier = "O7gvQej7pma9AtF7v7IsXmdlGSecYJyH57cLD8Y6zRunudBlzANypRp9DKM76WJeRhpANi15n2CdRULho/cEQ+lmpCY17SmK+1u2oxkbhpyc42NnavHJcN4ddcE4xqcMBKo8QJU0Hacs/S7AOFSyQN+kE7jAYWv9yAyHs6/GWNpU/FACGtJfibWfBFqoB72LsrfSLSeC7NxWR+VG+G2OlHhEoekrsKVQIvBCawGgjt9DhhbfKiFdKKr4yEdqECWYO8eD0Zuw4otr9X/uhIecmtXEPhrt1AgPd6dlOKE+jvc=";
    internal static string[] Keys
    {
        get
        {
            // A new Registration instance decrypts on every read, so a caller that reads Keys
            // repeatedly repeats the decryption each time.
            Registration Reg = new Registration();
            string DecryptedKey = Reg.Decrypt(Identifier, "YOUR-DECRYPTION-KEY");
            return DecryptedKey.Split(new char[]{'|'});
        }
    }
}
