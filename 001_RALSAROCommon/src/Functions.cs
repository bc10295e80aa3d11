/*
 * Declares a base whose virtual Exec takes a function profile as JSON and returns an empty string
 * unless a subclass overrides it.
 */
using System.Collections.Generic;
namespace RALSARO.Common
{
    public class Functions
    {
        public class FunctionProfile
        {
            public string FunctionName { get; set; } = "";
            public Dictionary<string, string> Args { get; set; } = new Dictionary<string, string>();
        };
        public virtual string Exec(string funcProfileJson)
        {
            return "";
        }

    }
}
