/*
 * Defines three scalar SQL functions for System.Data.SQLite, each taking one argument under the
 * name in its attribute. Olefun turns an OLE Automation date number into a DateTime, Suffixfun
 * removes NUL characters from values ending in one, and AddPrefixFun left-pads values shorter than
 * 8 characters with zeros.
 */
using System;
using System.Diagnostics.Contracts;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using System.Data.SQLite;

namespace debugg
{
    class SqliteFun
    {
        public SqliteFun()
        {

        }

        [SQLiteFunctionAttribute(Name = "Olefun", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Olefun : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                string val = args[0].ToString();

                if (!val.Equals(string.Empty))
                {
                    // The whole part counts days and the fraction is the time of day, so a value
                    // ending in .5 gives noon.
                    return DateTime.FromOADate(Convert.ToDouble(val));
                }
                else
                    return val;

            }
        }

        [SQLiteFunctionAttribute(Name = "Suffixfun", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class Fphmfun : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                // DBNull passes the null check, but its empty text has no trailing NUL, so it is
                // returned unchanged.
                if (args[0] != null && args.Length > 0)
                {
                    string val = args[0].ToString();

                    if (val.EndsWith("\0"))
                    {
                        // Every NUL is removed once the last character is one: "123\0\0" becomes
                        // "123", while "1\02" is left as is.
                        return val.Replace("\0", "");
                    }
                }
                // Returns the original object, so values that are not changed keep their SQL type.
                return args[0];
            }
        }

        [SQLiteFunctionAttribute(Name = "AddPrefixFun", Arguments = 1, FuncType = FunctionType.Scalar)]
        public class AddPrefixFun : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] != null && args.Length > 0)
                {
                    string val = args[0].ToString();
                    
                    // DBNull also reaches here as empty text and becomes "00000000"; values of 8
                    // or more characters are returned unchanged.
                    if (val.Length < 8)
                    {
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < 8 - val.Length; i++)
                        {
                            sb.Append("0");
                        }
                        // Example: "123" gets 5 zeros, giving "00000123"; a number argument comes
                        // back as text.
                        return sb.ToString() + val;
                    }
                }
                return args[0];
            }
        }

    }
}
