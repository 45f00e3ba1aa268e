/*
 * Parses one semicolon-separated settings string of key=value pairs into a DocumentCategory,
 * taking Description, Id, IsActive and DefaultValue from the keys 'Description', 'ID', 'Activ' and
 * 'Default'.
 */
using Microsoft.IdentityModel.Tokens;
using Valrarix.DataTransfer.Models;
using System;
using System.Text.RegularExpressions;

namespace Valrarix.Api.Aktenfinder.Helpers
{
    public class DatabaseHelper
    {
        public static DocumentCategory SplitValueEntry(string input) 
        {
            // IsNullOrEmpty is the string extension from Microsoft.IdentityModel.Tokens, so null
            // or empty input throws ArgumentNullException.
            if (input.IsNullOrEmpty()) throw new ArgumentNullException(nameof(input));

            // Splits only at semicolons that begin another pair, so 'ID=x;Description=A;B;Activ=1'
            // gives 'ID=x', 'Description=A;B' and 'Activ=1'.
            var parts = Regex.Split(input, ";(?=[^;]+=)");

            DocumentCategory documentCategory = new DocumentCategory();

            foreach (var item in parts)
            {
                if (item.Contains("Description="))
                {
                    try
                    {
                        // Takes the text between the first and second '=', so a value holding '='
                        // is cut there. Keys match by case-sensitive substring, and a key missing
                        // from the input leaves the property as new DocumentCategory() set it.
                        documentCategory.Description = item.Split("=")[1];
                    }
                    catch
                    {
                        documentCategory.Description = string.Empty;
                    }                    
                }

                if (item.Contains("ID="))
                {
                    try
                    {
                        // Text that is not a valid Guid makes the constructor throw, which falls
                        // back to Guid.Empty.
                        documentCategory.Id = new Guid(item.Split("=")[1]);
                    }
                    catch
                    {
                        documentCategory.Id = Guid.Empty;
                    }                    
                }

                if (item.Contains("Activ="))
                {
                    try
                    {
                        // Only the exact text '1' counts as active.
                        documentCategory.IsActive = item.Split("=")[1] == "1";
                    }
                    catch
                    {
                        documentCategory.IsActive = false;
                    }
                    
                }

                if (item.Contains("Default="))
                {
                    try
                    {
                        // A non-numeric or out-of-range value falls back to 0.
                        documentCategory.DefaultValue = int.Parse(item.Split("=")[1]);
                    }
                    catch
                    {
                        documentCategory.DefaultValue = 0;
                    }                    
                }
            }
            return documentCategory;
        }   
    }
}
