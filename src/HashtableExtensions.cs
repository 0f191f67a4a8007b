/*
 * Reads a Hashtable value as type T with loose conversion, for values whose stored type may differ
 * from the one wanted, such as numbers kept as double or long. Missing keys and null values give
 * defaultValue, as does any value that cannot be brought to T.
 */
using UnityEngine;
using System.Collections;

 public static class HashtableExtensions
 {
   public static T Get<T>(this Hashtable h, string key, T defaultValue)
   {
           object o = h[key];
           if (o == null)
               return defaultValue;
           
           if (typeof(T) == typeof(int))
           {
               // Fractions are cut toward zero, so 3.9 gives 3 and -3.9 gives -3. A string that
               // does not parse stays a string and ends as the default.
               if (o is double)
                   o = (int)(double)o;
               else if (o is long)
                   o = (int)(long)o;
               else if (o is float)
                   o = (int)(float)o;
               else if (o is string)
               {
                   int rslt; 
                   if (int.TryParse((string)o, out rslt))
                       o = rslt;
               }
           }
           else if (typeof(T) == typeof(float))
           {
               // Strings are not parsed here, so "1.5" gives the default.
               if (o is double)
                   o = (float)(double)o;
               else if (o is long)
                   o = (float)(long)o;
               else if (o is int)
                   o = (float)(int)o;
           }
           else if (typeof(T) == typeof(bool))
           {
               if (o is string)
               {
                   // Case and surrounding spaces are ignored, so " YES" gives true; any other word
                   // gives the default.
                   string stringValue = ((string)o).ToLower().Trim();
                   if (stringValue == "yes" || stringValue == "true" || stringValue == "1")
                   {
                       o = true;
                   }
                   else if (stringValue == "no" || stringValue == "false" || stringValue == "0")
                   {
                       o = false;
                   }
               }
           }
           else if (typeof(T) == typeof(string))
           {
               // Any non-string value becomes its ToString text, so 42 becomes "42".
               if (!(o is T))
               {
                   o = o.ToString();
               }
           }
           
           if (o is T)
               return (T)o;
           else
               return defaultValue;
   }
}
