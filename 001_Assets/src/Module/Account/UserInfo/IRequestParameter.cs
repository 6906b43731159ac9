/*
 * Lets an object give its values as a string-keyed dictionary, one entry per parameter.
 */
using System.Collections.Generic;

public interface IRequestParameter
{
    Dictionary<string, object> ToParametersDic();
}
