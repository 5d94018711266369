using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
    public enum ServerModeName
    {
        PROFILE
    }

    public enum StoreParamName
    {
        USER_ID
    }

    public class MessageArgs : Dictionary<StoreParamName, object>
    {
    }

    public static class ServerDataTransfer
    {
        /// <summary>
        /// A form with the field "mode" and one field per argument, names and mode in lower case
        /// (PROFILE, USER_ID → mode=profile, user_id=...).
        /// </summary>
        public static WWWForm makeRequest(ServerModeName _mode, MessageArgs _args)
        {
            var form = new WWWForm();
            form.AddField("mode", _mode.ToString().ToLowerInvariant());
            foreach (var arg in _args)
            {
                form.AddField(arg.Key.ToString().ToLowerInvariant(), Convert.ToString(arg.Value, CultureInfo.InvariantCulture));
            }
            return form;
        }
    }
}
