using System;
using System.Collections.Generic;
using CefSharp;
using POS.Core.SyncProcessor.Model;

namespace POS.Core.SyncProcessor
{
    public class JaldelixSync
    {
        public JaldelixSync(string attachDBFullName, string attachName)
        {
        }

        public void SyncDown(List<ProcessExecuteParameter> param, IJavascriptCallback successCallBack, IJavascriptCallback errorCallBack)
        {
            throw new NotImplementedException("Sync: jaldelixSync.SyncDown and DataOrganization bring the account's sales from the server into the local database");
        }

        public void DataOrganization(string name, IJavascriptCallback successCallBack, IJavascriptCallback errorCallBack)
        {
            throw new NotImplementedException("Sync: jaldelixSync.SyncDown and DataOrganization bring the account's sales from the server into the local database");
        }
    }

    public class RestHelper
    {
        public static void ExecuteAsyncEX(IJavascriptCallback callback, object data)
        {
            throw new NotImplementedException("Sync: jaldelixSync.SyncDown and DataOrganization bring the account's sales from the server into the local database");
        }
    }
}
