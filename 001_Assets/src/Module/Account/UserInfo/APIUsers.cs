/*
 * Builds request objects for the user-account, profile, school-search and notification endpoints;
 * this class only builds them, and sending them is RequestManager's job. Each URL is joined to
 * ServerDef.Host when the method is called. The nested parameter classes turn optional profile
 * pieces into nested dictionaries, so UpdateUserInfo sends only the parts and fields that were
 * given. Every parameter class is built through static factories, and its values cannot change
 * after construction.
 */
using System.Collections.Generic;
using Server.Requests;

public static class APIUsers
{
    /// <summary>
    /// These are expression-bodied properties, so they read ServerDef.Host again on every use. A
    /// custom host set at runtime therefore applies to any request built after it is set.
    /// </summary>
    private static string Module => ServerDef.Host + "/api/users";
    /// <summary>
    /// Unlike Module, this prefix has no "/api" segment.
    /// </summary>
    private static string ModuleWeb => ServerDef.Host + "/users";
    private static string ModuleCurrentUserWeb => ServerDef.Host + "/current_user";
    private static string ModuleSchoolQuery => ServerDef.Host + "/schools/search";

    #region Request

    public static ValderixRequest SignOut()
    {
        // Passes no parameter dictionary, because sign-out needs no body fields.
        return new ValderixRequest(Module + "/sign_out_for_app", null);
    }

    public static ValderixRequest ChangePassword(string orgPassword, string newPassword)
    {
        var url = Module + "/change_password";
        // Unlike ChangeLanguage, this passes false as the third constructor argument instead of
        // leaving the constructor default.
        return new ValderixRequest(url, new Dictionary<string, object>
        {
            {"new_password", newPassword},
            {"org_password", orgPassword}
        }, false);
    }

    public static ValderixRequest ChangeLanguage(string languageCode)
    {
        var url = Module + "/update_locale";
        return new ValderixRequest(url, new Dictionary<string, object>
        {
            {"locale", languageCode}
        });
    }

    public static ValderixRequest GetNearByGcIDs(int x, int y)
    {
        // The coordinates go into the query string by concatenation instead of into a parameter
        // dictionary. For example, x=3 and y=-5 end the URL with "get_nearby_user_gc_id?x=3&y=-5".
        // The path repeats ModuleWeb's prefix by hand.
        var url = ServerDef.Host + "/users/get_nearby_user_gc_id?x=" + x + "&y=" + y;
        return new ValderixRequest(url, null, true, 10f, 3);
    }
    
    public static ValderixRequest GetUserInfo(int id)
    {
        var url = ModuleWeb + "/personal_information.json";
        // Both values are sent as strings: "from_app" is the text "true", not a boolean, and the
        // id is converted with ToString.
        var parameterDictionary = new Dictionary<string, object>
        {
            { "from_app", "true" },
            { "gc_id", id.ToString() }
        };

        return new ValderixRequest(url, parameterDictionary);
    }

    public static ValderixRequest MergeItTeacherAccount(string username, string password)
    {
        var url = Module + "/merge";
        var parameterDictionary = new Dictionary<string, object>
        {
            { "account", username },
            { "password", password }
        };

        return new ValderixRequest(url, parameterDictionary);
    }

    public static ValderixRequest SchoolSearch(string keyword)
    {
        // The search goes to the host-level "/schools/search" path, not to any of the users
        // prefixes.
        var url = ModuleSchoolQuery;
        var parameterDictionary = new Dictionary<string, object>
        {
            { "query", keyword }
        };
        return new ValderixRequest(url, parameterDictionary);
    }

    public static ValderixRequest UpdateUserInfo(BasicInfoParameters basicInfoParameters)
    {
        // PATCH is stored on the request itself. RequestManager.DoQueryAsync uses
        // request.RequestMethod only when it is called with its default Post verb, so the Get, Put
        // and Delete wrappers would override this verb.
        return new ValderixRequest(ModuleCurrentUserWeb + "/basic_info", basicInfoParameters.ToParametersDic(), true, 20f, 4, BestHTTP.HTTPMethods.Patch);
    }

    public static ValderixRequest NotificationsRead(List<string> slugs)
    {
        // The list of slugs goes into the body as one value; the request decides how to serialize
        // it.
        var body = new Dictionary<string, object> { { "slugs", slugs } };

        return new ValderixRequest(ModuleCurrentUserWeb + "/notifications/new_subscriptions/read", body, true, 20f, 4, BestHTTP.HTTPMethods.Patch);
    }

    #endregion

    #region Parameters
    
    /// <summary>
    /// Groups the three optional sections of a profile update. The constructor is private, so
    /// Create is the only way to get an instance. Each section is written only when it is non-null,
    /// so Create(null, null, null) serializes to an empty dictionary.
    /// </summary>
    public class BasicInfoParameters : IRequestParameter
    {
        private UserParameters User { get; }
        private SchoolParameters School { get; }
        private SupervisorParameters Supervisor { get; }

        public Dictionary<string, object> ToParametersDic()
        {
            var Dic = new Dictionary<string, object>();
            // This checks only for null. A section whose fields are all empty is still added, as
            // an empty nested dictionary, for example {"user": {}}.
            if (User != null)
            {
                Dic.Add("user", User.ToParametersDic());
            }
            if (School != null)
            {
                Dic.Add("school", School.ToParametersDic());
            }
            if (Supervisor != null)
            {
                Dic.Add("supervisor", Supervisor.ToParametersDic());
            }

            return Dic;
        }

        private BasicInfoParameters(UserParameters user, SchoolParameters school, SupervisorParameters supervisor)
        {
            User = user;
            School = school;
            Supervisor = supervisor;
        }

        public static BasicInfoParameters Create(UserParameters user, SchoolParameters school, SupervisorParameters supervisor)
        {
            return new BasicInfoParameters(user, school, supervisor);
        }

        #region SubClass

        /// <summary>
        /// Each field is written only when it is neither null nor empty. This means the class
        /// cannot send an empty string, for example to clear a field on the server.
        /// </summary>
        public class UserParameters : IRequestParameter
        {
            private string RealName { get; }
            private string NickName { get; }
            private string Email { get; }
            private string ContactPhoneNumber { get; }
            private string Country { get; }
            private string Grade { get; }

            public Dictionary<string, object> ToParametersDic()
            {
                var Dic = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(RealName))
                {
                    Dic.Add("realname", RealName);
                }
                if (!string.IsNullOrEmpty(NickName))
                {
                    Dic.Add("nickname", NickName);
                }
                if (!string.IsNullOrEmpty(Email))
                {
                    Dic.Add("email", Email);
                }
                if (!string.IsNullOrEmpty(ContactPhoneNumber))
                {
                    Dic.Add("contact_phone_number", ContactPhoneNumber);
                }
                if (!string.IsNullOrEmpty(Country))
                {
                    Dic.Add("country", Country);
                }
                if (!string.IsNullOrEmpty(Grade))
                {
                    Dic.Add("grade", Grade);
                }

                return Dic;
            }

            private UserParameters(string realName, string nickName, string email, string contactPhoneNumber, string country, string grade)
            {
                RealName = realName;
                NickName = nickName;
                Email = email;
                ContactPhoneNumber = contactPhoneNumber;
                Country = country;
                Grade = grade;
            }

            public static UserParameters Create(string realName, string nickName, string email, string contactPhoneNumber, string country, string grade)
            {
                return new UserParameters(realName, nickName, email, contactPhoneNumber, country, grade);
            }
        }

        public class SchoolParameters : IRequestParameter
        {
            private string SchoolId { get; }
            private string CustomSchoolName { get; }

            /// <summary>
            /// These constants are sent unchanged by the custom-name path; the code gives them no
            /// further meaning.
            /// </summary>
            private const string CustomSchoolId = "-1";
            private const string CustomSchoolRegion = "-1";
            private const string CustomSchoolCity = "-1";

            /// <summary>
            /// The result depends on the factory used. WithSchoolId("42") gives {"school_id":"42"}.
            /// WithCustomSchoolName("X") gives school_id, region and city all set to "-1", plus
            /// custom_school_name "X". WithCustomSchoolName("") gives only {"school_id":"-1"},
            /// because region and city are added only together with a non-empty name.
            /// </summary>
            public Dictionary<string, object> ToParametersDic()
            {
                var Dic = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(SchoolId))
                {
                    Dic.Add("school_id", SchoolId);
                }
                if (!string.IsNullOrEmpty(CustomSchoolName))
                {
                    Dic.Add("custom_school_name", CustomSchoolName); 
                    Dic.Add("region", CustomSchoolRegion);
                    Dic.Add("city", CustomSchoolCity);
                }

                return Dic;
            }

            /// <summary>
            /// The constructor is private, so one of the two factories below always fixes which
            /// pair of values is set.
            /// </summary>
            private SchoolParameters(string schoolId, string customSchoolName)
            {
                SchoolId = schoolId;
                CustomSchoolName = customSchoolName;
            }

            public static SchoolParameters WithSchoolId(string schoolId)
            {
                // Passing string.Empty keeps custom_school_name, region and city out of the
                // output.
                return new SchoolParameters(schoolId, string.Empty);
            }

            public static SchoolParameters WithCustomSchoolName(string customSchoolName)
            {
                return new SchoolParameters(CustomSchoolId, customSchoolName);
            }
        }

        /// <summary>
        /// Works like UserParameters: null or empty name, email or phone values are left out of the
        /// dictionary.
        /// </summary>
        public class SupervisorParameters : IRequestParameter
        {
            private string Name { get; }
            private string Email { get; }
            private string Phone { get; }

            public Dictionary<string, object> ToParametersDic()
            {
                var Dic = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(Name))
                {
                    Dic.Add("name", Name);
                }
                if (!string.IsNullOrEmpty(Email))
                {
                    Dic.Add("email", Email);
                }
                if (!string.IsNullOrEmpty(Phone))
                {
                    Dic.Add("phone", Phone);
                }

                return Dic;
            }

            private SupervisorParameters(string name, string email, string phone)
            {
                Name = name;
                Email = email;
                Phone = phone;
            }

            public static SupervisorParameters Create(string name, string email, string phone)
            {
                return new SupervisorParameters(name, email, phone);
            }
        }

        #endregion

    }

    #endregion

}
