/*
 * Picks a parser for a file from the first two letters of its extension, then runs two cleanup
 * steps on the parser before returning it. An unrecognised prefix, or an extension shorter than
 * two characters, yields null.
 */
using System;
using System.IO;
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.Classes
{
    public class ParserBuilder
    {
      public static IParser GetParser(string fileName)
      {
        if (fileName == null || string.IsNullOrEmpty(fileName.Trim()))
          throw new ArgumentNullException("fileName", "Имя файла не инициализировано или пустое");
        FileInfo fi = new FileInfo(fileName);
        // Trimming the dot gives e.g. "ZS1" for "data.zs1", whose prefix is "ZS".
        string extension = fi.Extension.Trim('.');
        if (extension.Length < 2)
          return null;
        // Uppercasing makes matching case-insensitive, so "pp" selects the payment order parser.
        string fileType = extension.Substring(0,2).ToUpper();
        IParser parser = null;
        switch (fileType)
        {
          case "ZS": {parser = new MoneyOrderParser(fileName);break;}
          case "RP":
          case "PP":
          case "PF": {parser = new PaymentOrderParser(fileName);break;}
          case "BR":
          case "LB": {parser = new BrLboParser(fileName);break;}
        }
        if (parser != null)
        {
          // Cleanup runs only when a parser matched: forbidden symbols are replaced first, then
          // line ends are restored.
          parser.ReplaceForbiddenSymbols();
          parser.RestoreLineEnds();
        }
        return parser;
      }
    }
}
