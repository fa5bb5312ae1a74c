/*
 * Hashes the executable file of the running process with MD5 and returns the digest as an
 * uppercase hexadecimal string.
 */
using System;
using System.Security.Cryptography;
using System.Diagnostics;
using System.IO;

//====================================================================================
// Refers to Window&Mac version 0.95.4.4551
//====================================================================================

namespace TalviMex.Manager
{
  public class Protection
  {
    //==================================================================
    // Constructors
    //==================================================================

    public Protection() {; }

    //==================================================================
    // Methods
    //==================================================================

    public static string GetMd5() {
      string text = string.Empty;
      using (MD5CryptoServiceProvider cryptoService = new MD5CryptoServiceProvider()) {
        string fileName = Process.GetCurrentProcess().MainModule.FileName;
        // ComputeHash reads the whole file stream, and only after that does cryptoService.Hash
        // hold the digest read below.
        using (StreamReader read = new StreamReader(fileName)) { cryptoService.ComputeHash(read.BaseStream); }
        // Each of the 16 digest bytes becomes two lowercase hex digits, giving 32 characters
        // before ToUpper.
        for (int i = 0; i < cryptoService.Hash.Length; ++i) { text += cryptoService.Hash[i].ToString("x2"); }
      }
      return text.ToUpper();
    }
  }
}
