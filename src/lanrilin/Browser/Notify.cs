/*
 * Exposes host functions to a page running in a CefSharp browser. It turns JavaScript calls into
 * work on the host: window and control-box changes, API address lookup, local database backup and
 * clearing, image saving, printing, cash drawers, serial scales, customer displays, scanner hooks,
 * card readers and speech. Most methods re-serialize their JSON-like argument with Json.NET, call
 * into App, UserHelper, SQLiteHelper or a device helper, and report back through optional
 * IJavascriptCallback handles, usually passing ex.Message to the fail callback. The static fields
 * (scanner hook, speech synthesizer, chosen voice, data-clearing helper) are shared by every
 * Notify instance, while the scale connection in _rs232 belongs to one instance. A scale must be
 * opened through execScale before readings reach sendScale, because sendScale formats the script
 * stored on _rs232.
 */
#region

using CefSharp;
using ESCPOS.Printer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using PrintCore;
using POS.Core.Model;
using POS.SerialPort;
using POS.SerialPort.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using lanrilin.Controls;
using lanrilin.DataClear;
using lanrilin.Extensions;
using lanrilin.Popup;

#endregion

namespace lanrilin.Browser
{
    public class Notify
    {
        private readonly SQLitePlugin plugin = new SQLitePlugin();
        /// <summary>
        /// Scale connection for this instance. execScale opens, replaces or closes it, and
        /// sendScale reads its Changed check and Script on every reading.
        /// </summary>
        private POS.SerialPort.RS232 _rs232;
        /// <summary>
        /// Static, so the hook is built once by scanerHookStart and reused by all instances; later
        /// start calls keep the callback from the first creation.
        /// </summary>
        internal static ScanerHook scanerHook;
        /// <summary>
        /// Created on the first PlayVoice call and kept for the process lifetime. iv caches the
        /// voice chosen on that first call, so the culture search runs only once.
        /// </summary>
        static SpeechSynthesizer synth = null;
        static InstalledVoice iv = null;

        /// <summary>
        /// Shared by DataClear, CheckDBHealth and the storage-duration members, so a duration set
        /// through one instance is seen by all.
        /// </summary>
        static DataClearing dataClearing = new DataClearing();

        /// <summary>
        /// Holds the player from the most recent PlayVoice call; each call assigns a new one.
        /// </summary>
        private WaveOut waveout = null;

        public Notify()
        {
        }

        public void showPopup()
        {
            // Does nothing until a popup object exists; otherwise its main form must be a
            // Frm_Popup, or the cast throws.
            if (App.popupObj != null)
                ((Frm_Popup)App.popupObj.mainform).init();
        }

        public void showDevTools()
        {
            App.browserShowObj.browser.GetBrowser().ShowDevTools();
        }

        public void switchwindow(object param, IJavascriptCallback onsuccess = null)
        {
            // The argument arrives as a JavaScript object, so it is turned back into a JSON string
            // before App.Switchwindow receives it.
            var str = JsonConvert.SerializeObject(param);
            JObject obj = JObject.Parse(str);
            App.Switchwindow(str);
            // The callback is kept on App rather than invoked here, replacing any callback stored
            // by an earlier call.
            App.common_print_function = onsuccess;
        }

        public string created(IJavascriptCallback onsuccess = null)
        {
            // App.BeforeInit runs first, so the callback's "created" message is sent only after
            // initialisation, and BeforeInit's result is also returned to the page.
            var result = App.BeforeInit();
            if (onsuccess != null)
            {
                onsuccess.ExecuteAsync("created");
            }
            return result;
        }

        /// <summary>
        /// 初始登录用户信息
        /// </summary>
        /// <param name="param"></param>
        public void init_logininfo(object param, IJavascriptCallback onsuccess = null)
        {
            // Failures are only logged. The callback runs only after UserHelper.InitLogin
            // succeeds, so the page hears nothing when login setup throws.
            try
            {
                string data = JsonConvert.SerializeObject(param);
                Log.WriterNormalLog("init_logininfo");
                UserHelper.InitLogin(data);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync();
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// 上传data.db
        /// </summary>
        /// <param name="onsuccess"></param>
        public void uploaddata(IJavascriptCallback onsuccess = null)
        {
            try
            {
                // The callback fires only when the upload returns without throwing; a failure is
                // logged and the page gets no reply.
                POSApiHelper.UpLoadDatadbFile();
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("uploaddata success");
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        public void downloaddata(string param, IJavascriptCallback onsuccess = null)
        {
            // The param argument is ignored; the callback only receives a fixed message.
            if (onsuccess != null)
            {
                onsuccess.ExecuteAsync("popmsg success");
            }
        }

        public void popmsg(string param, IJavascriptCallback onsuccess = null)
        {
            // The script runs without being awaited, so "popmsg success" may reach the callback
            // before the script has finished.
            App.browserShowObj.browser.GetBrowser().MainFrame.EvaluateScriptAsync(param);
            if (onsuccess != null)
            {
                onsuccess.ExecuteAsync("popmsg success");
            }
        }

        public void hideControlBox()
        {
            App.frmShow.ControlBox = false;
        }

        public void showControlBox()
        {
            // Clears App.isClose, undoing what showTipsDialog set, before the window's close box
            // comes back.
            App.isClose = false;
            App.frmShow.ControlBox = true;
        }

        public object showTipsDialog()
        {
            // Sets App.isClose and hides the close box before the page's tips dialog flag is set.
            // The script result (or the 3-second timeout outcome) is returned as given by
            // EvaluateScript.
            App.isClose = true;
            hideControlBox();
            return App.browserShowObj.EvaluateScript("demo.$store.state.show.showTipsDialog=true;", TimeSpan.FromSeconds(3));
        }

        public void closeCancel()
        {
            // Cancelling the close dialog only restores the control box and resets App.isClose
            // through showControlBox.
            showControlBox();
        }

        public void CopyData(IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                var source_path = SQLiteHelper.FullPath;
                // Appends a timestamp in yyyyMMddHHmmss form to the database path, so each backup
                // sits beside the original with a per-second suffix.
                var target_path = string.Format("{0}." + DateTime.Now.ToString("yyyyMMddHHmmss"), source_path);
                // Overwrite is allowed, so two backups made within the same second leave only the
                // later copy.
                System.IO.File.Copy(source_path, target_path, true);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("ok");
                }
            }
            catch (Exception e)
            {
                Log.WriterExceptionLog("data.db 备份失败。");
                if (onfail != null)
                {
                    onfail.ExecuteAsync(e.Message);
                }
            }
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        /// <param name="param"></param>
        public void clearData(object jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // The control box stays hidden while clearing runs; the finally block restores it
                // on every exit, including the early returns after a server refusal.
                hideControlBox();
                var para = "";
                // A null argument throws here and ends in the catch, which reports ex.Message to
                // onfail.
                if (jsonText.GetType().Name.Equals("String"))
                {
                    // The pattern doubles any backslash not followed by b, f, r, n, t, backslash,
                    // slash or a quote. For example, C:\data becomes C:\\data, so JObject.Parse
                    // reads a literal backslash instead of rejecting the unknown escape \d.
                    var p = @"(\\[^bfrnt\\/'""])";
                    para = Regex.Replace(Convert.ToString(jsonText), p, @"\$1");
                }
                else
                {
                    para = JsonConvert.SerializeObject(jsonText);
                }
                var jObject = JObject.Parse(para);
                // Only "0" clears the server side first; any other value goes straight to the
                // local step. A missing key throws and is reported through onfail.
                var islocalonly = jObject.GetValue("islocalonly").ToString();
                if (islocalonly.Equals("0"))
                {
                    //清服务端数据-posweb
                    Log.WriterNormalLog("clearPOSData:start");
                    string vscode = jObject.GetValue("vscode").ToString();
                    string postToken = "{\"vscode\":\"" + vscode + "\"}";
                    // getApiUrl returns "" for an unknown type, but "posurl" is a fixed case, so
                    // the address comes from App.Config.POSURL.
                    string response = Utils.SendPost(this.getApiUrl("posurl") + "/clear/data", postToken);
                    jObject = JObject.Parse(response);
                    // Success requires a "code" field equal to "0"; otherwise the whole reply goes
                    // to onfail, and the VIP and local steps are skipped.
                    if (!jObject.ContainsKey("code") || !jObject.GetValue("code").ToString().Equals("0"))
                    {
                        Log.WriterNormalLog(jObject.ToString());
                        if (onfail != null) onfail.ExecuteAsync(jObject.ToString());
                        return;
                    }
                    //清除服务端数据-vipapi
                    Log.WriterNormalLog("clearVIPData:start");
                    // The VIP clear runs only after the POS clear succeeds, so a VIP failure
                    // leaves server POS data already cleared and local data untouched.
                    response = Utils.SendPost(getApiUrl("vipurl") + "/vip/clearData", "{\"systemName\": \"rentalor\"}");
                    jObject = JObject.Parse(response);
                    if (!jObject.ContainsKey("code") || !jObject.GetValue("code").ToString().Equals("0"))
                    {
                        Log.WriterNormalLog(jObject.ToString());
                        if (onfail != null) onfail.ExecuteAsync(jObject.ToString());
                        return;
                    }
                }
                //清除本地数据
                Log.WriterNormalLog("clear data.db");
                // The local database is moved aside only after every requested server step has
                // succeeded.
                SQLiteHelper.MoveUserDb();
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("success");
                }
            }
            catch (Exception ex)
            {
                Log.WriterNormalLog("clear " + ex.Message);
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
            finally
            {
                showControlBox();
            }
        }

        /// <summary>
        /// 刷新主界面
        /// </summary>
        public void reloadForm()
        {
            try
            {
                App.browserShowObj.Reload();
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        public void CloseMainForm()
        {
            try
            {
                // Marshals to the UI thread because the form and browser must be touched there.
                // Errors inside the delegate go to the normal log, while errors in marshalling
                // itself go to the exception log.
                App.mainform.InvokeOnUiThreadIfRequired(() =>
                {
                    try
                    {
                        Log.WriterNormalLog("CloseMainForm:start");
                        App.frmShow.ControlBox = true;
                        // The second screen is closed before the app shuts down; closeSecondScreen
                        // logs and swallows its own errors, so shutdown still proceeds.
                        this.closeSecondScreen();
                        App.browserShowObj.CloseApp();
                        Log.WriterNormalLog("CloseMainForm:end");
                    }
                    catch (Exception innerEx)
                    {
                        Log.WriterNormalLog("CloseMainForm:" + innerEx.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog("CloseMainForm:" + ex.Message);
            }
        }

        /// <summary>
        /// 判断网络是否连接
        /// </summary>
        /// <returns></returns>
        public bool isConnected()
        {
            // Every call writes a log line, so frequent polling from the page grows the log
            // accordingly.
            var result = NetworkConnection.IsConnected;
            Log.WriterNormalLog("isConnected........................" + result.ToString());
            return result;
        }

        public void reSendToWebBrowser()
        {
            UserHelper.ReSendToWebBrowser();
        }

        public string getMac()
        {
            return Configs.Mac;
        }

        public string getVersion()
        {
            var version = Configs.Version;
            // The suffix is added only when is_product equals false; any other value returns the
            // plain version string.
            if (false.Equals(Configs.is_product))
            {
                version += "(体验版)";
            }
            return version;
        }

        /// <summary>
        /// 获取接口地址
        /// </summary>
        /// <returns></returns>
        public string getApiUrl(string type)
        {
            // Maps a key to a configured address; unknown keys, and matching is case-sensitive,
            // fall through and return an empty string.
            string api = "";
            switch (type)
            {
                case "ip":
                    api = App.Config.APIURL;
                    break;           //电脑端请求的服务器地址
                case "posurl":
                    api = App.Config.POSURL;
                    break;
                case "vipurl":
                    api = App.Config.VIPURL;
                    break;
                case "pushurl":
                    api = App.Config.PUSHURL;
                    break;
                case "payurl":
                    api = App.Config.PAYURL;
                    break;
                case "webSocketUrl":
                    api = App.Config.WEBSOCKETURL;
                    break;   //websocket地址
                case "billUrl":
                    api = App.Config.BILLURL;
                    break;
            }
            return api;
        }

        /// <summary>
        /// 保存图片
        /// </summary>
        /// <param name="type"></param>
        public void saveImage(string type, string filebase64, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // The logo folder under the application base directory is created on demand, so
                // the first save works on a fresh install.
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Configs.LogoDir);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string file_name = type + ".png";
                // Both paths are made absolute and the folder gets a trailing separator before
                // comparing. A type such as ..\x resolves outside the folder and is rejected, and
                // the separator keeps a sibling folder that shares the prefix from matching.
                string full_name = Path.GetFullPath(Path.Combine(folder, file_name));
                string folder_root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (!full_name.StartsWith(folder_root, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("invalid image type", "type");
                }
                // Drops everything up to the first comma, removing a data-URL header. With no
                // comma, IndexOf gives -1, the start index becomes 0, and the whole string is
                // kept.
                filebase64 = filebase64.Substring(filebase64.IndexOf(",") + 1);
                Image image = new Bitmap(filebase64.Base64StringToImage());
                // Any existing file of the same name is deleted first, so the new image replaces
                // it.
                if (File.Exists(full_name))
                {
                    File.Delete(full_name);
                }
                image.Save(full_name);
                // A fresh GUID query string makes each returned URL different, so the page loads
                // the new file rather than a cached copy of the old one.
                string url = Configs.Scheme + "://" + Configs.DomainName + "/" + Configs.LogoDir.Replace("\\", "/") + "/" + file_name + "?" + Guid.NewGuid().ToString("N");
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync(url);
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        #region 打印处理
        /// <summary>
        /// 打印小计单
        /// </summary>
        /// <param name="param"></param>
        public void printtip(string printname, string jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // Same backslash-doubling step as clearData, so Windows-style paths in the text
                // survive JArray.Parse.
                var p = @"(\\[^bfrnt\\/'""])";
                jsonText = Regex.Replace(jsonText, p, @"\$1");
                JArray jsonObj = JArray.Parse(jsonText);
                foreach (var item in jsonObj)
                {
                    // A fresh printer object is requested for each array element, and each element
                    // is printed separately. A failure midway leaves earlier elements printed and
                    // reports only the error.
                    var printer = PrinterFactory.GetPrinter_70(printname);
                    printer.Print(item);
                }
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("printtip success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        public void PrintLabel(string printname, string jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                Log.WriterNormalLog(printname + ":" + jsonText);
                // The incoming JSON array is wrapped as the items property of an object. Json.NET
                // accepts the unquoted key, so [ {...} ] becomes {items:[ {...} ]}.
                PrintLabelModel data = JsonConvert.DeserializeObject<PrintLabelModel>(string.Format("{{items:{0}}}", jsonText));
                // An empty array gives zero items and is reported as "data is null" without
                // printing.
                if (data == null || data.items == null || data.items.Count == 0)
                {
                    if (onfail != null)
                    {
                        onfail.ExecuteAsync("data is null");
                    }
                    return;
                }
                data.printname = printname;
                PrintHelper.PrintLabel(data);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("PrintLabel success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        public void PrintLabel40(string printname, string jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                Log.WriterNormalLog(printname + ":" + jsonText);
                PrintLabelModel data = JsonConvert.DeserializeObject<PrintLabelModel>(string.Format("{{items:{0}}}", jsonText));
                if (data == null || data.items == null || data.items.Count == 0)
                {
                    if (onfail != null)
                    {
                        onfail.ExecuteAsync("data is null");
                    }
                    return;
                }
                data.printname = printname;
                // Same as PrintLabel, except setModel_40 adjusts the model after the printer name
                // is set and before printing.
                data.setModel_40();
                PrintHelper.PrintLabel(data);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("PrintLabel success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        public void printLabel_new(object jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // Unlike PrintLabel, the whole object (including the printer name) comes from the
                // page and goes to PrintLabel_new without an empty-items check.
                var param = JsonConvert.SerializeObject(jsonText);
                Log.WriterNormalLog(param);
                var printModel = JsonConvert.DeserializeObject<PrintLabelModel>(param);
                PrintHelper.PrintLabel_new(printModel);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("PrintLabel success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        public void PrintPOS(object jsonText, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // The logo folder is passed along with the raw argument, so print jobs can refer
                // to images saved by saveImage.
                ESCPOS.Printer.PrinterNomalFactory.PrintCommon(jsonText, Configs.LogoDir);
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("PrintPOS success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        public void OpenCashBox(string printname, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // The drawer command is queued on the printer and only sent when PrintDocument
                // runs, so both calls are needed.
                var printer = new POSPrinter(printname);
                printer.OpenDrawer();
                printer.PrintDocument();
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("OpenCashBox success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        public void OpenCashBox_separate(string _spPortName, int _spBaudRate, int _spDataBits, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null, StopBits _spStopBits = StopBits.One)
        {
            try
            {
                Log.WriterNormalLog("OpenCashBox_separate:" + _spPortName);
                // Opens a short-lived port for a single command. Parity is not set, so the
                // SerialPort default applies; a busy or missing port throws on Open and is
                // reported to onfail.
                var _sp = new System.IO.Ports.SerialPort();
                _sp.PortName = _spPortName;
                _sp.BaudRate = _spBaudRate;
                _sp.StopBits = _spStopBits;
                _sp.DataBits = _spDataBits;
                _sp.Open();
                var _value = new string(new[] { (char)0x1B, 'p', (char)0x00, 'E', 'E' });
                // WriteLine appends the port's NewLine after the five-character command.
                _sp.WriteLine(_value);
                _sp.Close();
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("OpenCashBox success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        public string ListPrinters()
        {
            // Returns App.Printers unchanged; this class does no enumeration of its own.
            return App.Printers;
        }
        #endregion

        #region 扫描电子秤

        public void scanerHookStart()
        {
            if (scanerHook == null)
            {
                // Each scan is serialized to JSON and then wrapped as a single-quoted JavaScript
                // string literal. As a result, $scanerObj holds JSON text rather than an object,
                // while $scanerCodes holds the Result value as a string.
                scanerHook = new ScanerHook((scanerCodes) =>
                {
                    var jsonstr = JsonConvert.ToString(JsonConvert.SerializeObject(scanerCodes), '\'');
                    App.browserShowObj.RunJS("console.log(" + jsonstr + ");$scanerObj = " + jsonstr + ";$scanerCodes = " + JsonConvert.ToString(scanerCodes.Result, '\'') + ";");
                });
            }
            // Start and Stop run on the UI thread; the null-conditional call lets Stop run
            // harmlessly before any hook exists.
            App.mainform.InvokeOnUiThreadIfRequired(() =>
            {
                scanerHook?.Start();
            });
        }

        public void scanerHookStop()
        {
            App.mainform.InvokeOnUiThreadIfRequired(() =>
            {
                scanerHook?.Stop();
            });
        }

        public async void reloadAd()
        {
            try
            {
                if (App.browserBackObj != null && App.browserBackObj.browser != null)
                {
                    // The reload runs on a worker thread. Awaiting it lets an exception thrown
                    // there come back into this try and be logged; the method is async void, so
                    // the page gets no completion signal.
                    await Task.Run(() =>
                    {
                        App.browserBackObj.reloadAdvertData();
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        public async void reloadScreen2(object data)
        {
            try
            {
                if (App.browserBackObj != null && App.browserBackObj.browser != null)
                {
                    // Same pattern as reloadAd, passing the page's data straight to the second
                    // screen's Reload.
                    await Task.Run(() =>
                    {
                        App.browserBackObj.Reload(data);
                    });
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        private void Rs232_ExecuteResponse(string data)
        {
            // Called from the RS232 response event. After a 1 ms pause, the reading is forwarded
            // to the page through sendScale.
            System.Threading.Thread.Sleep(1);
            this.sendScale(data);
        }

        /// <summary>
        /// JavaScript外予（电子秤使用）
        /// </summary>
        /// <param name="script"></param>
        public async void sendScale(string data)
        {
            try
            {
                // The page is updated only when _rs232.Changed accepts the reading. If _rs232 was
                // cleared by execScale meanwhile, the call throws and is only logged.
                if (this._rs232.Changed(data))
                {
                    // Script is a format string from the page; {0} is replaced by the raw reading.
                    // For example, "setWeight('{0}')" with 1.25 yields setWeight('1.25').
                    var script = string.Format(this._rs232.Script, data);
                    await App.browserShowObj.browser.GetBrowser().MainFrame.EvaluateScriptAsync(script);
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        public void execScale(object param)
        {
            try
            {
                // A null argument is the close request: any open port is closed and the field
                // cleared.
                if (param == null)
                {
                    if (this._rs232 != null)
                    {
                        this._rs232.ClosePort();
                        this._rs232 = null;
                    }
                    return;
                }
                var str = JsonConvert.SerializeObject(param);
                Log.WriterNormalLog(str);
                JObject obj = JObject.Parse(str);
                // Opening requires exec equal to "open" and a non-empty scaleName. A missing key
                // throws, is only logged, and leaves any current port as it was.
                if (obj["exec"].ToString() == "open" && !string.IsNullOrEmpty(obj["scaleName"].ToString()))
                {
                    if (this._rs232 != null)
                    {
                        this._rs232.ClosePort();
                        this._rs232 = null;
                    }
                    var port = obj["port"].ToString();
                    var baudrate = Convert.ToInt32(obj["baudrate"].ToString());
                    var databits = Convert.ToInt32(obj["databits"].ToString());
                    // Parity and stop bits arrive as enum numbers. For example, parity 0 gives
                    // None and stopBits 1 gives One.
                    var parity = (System.IO.Ports.Parity)int.Parse(obj["parity"].ToString());
                    var stopBits = (System.IO.Ports.StopBits)int.Parse(obj["stopBits"].ToString());
                    var scaleName = obj["scaleName"].ToString();
                    this._rs232 = new POS.SerialPort.RS232(port, baudrate, databits, parity, stopBits, scaleName);
                    this._rs232.Script = obj["script"].ToString();
                    // Script is set before the handler is attached, so the first reading already
                    // has a script to format.
                    this._rs232.ExecuteResponse += Rs232_ExecuteResponse;
                    
                }
                else
                {
                    // Any exec value other than "open", or an empty scaleName, closes the current
                    // port.
                    if (this._rs232 != null)
                    {
                        this._rs232.ClosePort();
                        this._rs232 = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        public string getScaleList()
        {
            string result = string.Empty;
            try
            {
                // Returns an empty string when the helper throws, so the page must treat "" as "no
                // list".
                result = JsonConvert.SerializeObject(ElectronicScaleHelper.GetAllElectronicScale());
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
            return result;
        }

        public string[] getPortNames()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }

        /// <summary>
        /// 客显
        /// </summary>
        /// <param name="param"></param>
        public void customerdisplay(object param, IJavascriptCallback funsuccess = null, IJavascriptCallback funfail = null)
        {
            try
            {
                // When App.hasCustomerDisplay is false, the call fails with a message and no port
                // is opened.
                if (!App.hasCustomerDisplay)
                {
                    if (funfail != null)
                    {
                        funfail.ExecuteAsync("客显设备异常");
                    }
                    return;
                }
                var paramModel = JsonConvert.SerializeObject(param);
                JObject obj = JObject.Parse(paramModel);
                Log.WriterNormalLog(paramModel);
                var port = obj["port"].ToString();
                var baudrate = Convert.ToInt32(obj["baudrate"].ToString());
                var databits = Convert.ToInt32(obj["databits"].ToString());
                // Stop bits are passed as text to CustomerDisplay, unlike execScale, which casts
                // them to the enum.
                var stopBits = obj["stopBits"].ToString();
                var cd = new CustomerDisplay(port, baudrate, stopBits, databits);
                // displaytype and displaydata are optional. Without them, the default display type
                // and an empty string are used.
                if (obj["displaytype"] != null)
                {
                    cd.DispiayType = (CustomerDispiayType)Convert.ToInt32(obj["displaytype"].ToString());
                }
                var displaydata = "";
                if (obj["displaydata"] != null)
                {
                    displaydata = obj["displaydata"].ToString();
                }
                cd.DisplayData(displaydata);
                if (funsuccess != null)
                {
                    funsuccess.ExecuteAsync("success");
                }
            }
            catch (Exception ex)
            {
                if (funfail != null)
                {
                    funfail.ExecuteAsync(ex.Message);
                }
            }
        }
        #endregion

        #region 刷卡器
        public void SetVipCardReader(int useCardReader, IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                // The reader mode goes to UserHelper as text. Only 1 produces the start message;
                // every other value reports a stop.
                UserHelper.ReadCard_init(useCardReader.ToString());
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync(1 == useCardReader ? "SetVipCardReader_Start success" : "SetVipCardReader_Stop success");
                }
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        #endregion

        public void PlayVoice(string voice, float volume = 1.0F, IJavascriptCallback onfail = null)
        {
            try
            {
                // The first call sends output to the default device at full synthesizer volume.
                // Each later speech task redirects output to a memory stream, so audible volume
                // comes from the NAudio stage.
                if (synth == null)
                {
                    synth = new SpeechSynthesizer();
                    // 设置音频流输出到默认设备. 
                    synth.SetOutputToDefaultAudioDevice();
                    synth.Volume = 100;
                }
                // The first enabled voice whose culture is zh-CN is chosen and cached in iv for
                // all later calls.
                if (iv == null)
                {
                    foreach (var item in synth.GetInstalledVoices())
                    {
                        if (item.Enabled == true && "zh-cn".Equals(item.VoiceInfo.Culture.Name.ToLower()))
                        {
                            iv = item;
                            break;
                        }
                    }
                    synth.SelectVoice(iv.VoiceInfo.Name);
                }

                // Speech is synthesized and played on a worker thread, so this method returns
                // before the sound starts.
                Task.Run(() =>
                {
                    MemoryStream wavStream = new MemoryStream();
                    // The synthesizer writes WAV data into memory. The stream is rewound to
                    // position 0 so WaveFileReader can read it from the header.
                    synth.SetOutputToWaveStream(wavStream);

                    synth.Speak(voice);
                    wavStream.Flush();
                    wavStream.Position = 0;

                    waveout = new WaveOut();
                    WaveFileReader waveReader = new WaveFileReader(wavStream);
                    VolumeSampleProvider sampleProvider = new VolumeSampleProvider(waveReader.ToSampleProvider());
                    // The page's volume scales the samples, so 1.0 leaves them unchanged and 0.5
                    // halves their amplitude.
                    sampleProvider.Volume = volume;
                    waveout.Init(sampleProvider);
                    waveout.Play();
                });
            }
            catch (Exception ex)
            {
                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
                Log.WriterExceptionLog(ex.Message);
            }
        }

        public void closeSecondScreen()
        {
            try
            {
                // Closing is skipped when no second-screen object exists; errors are logged and
                // not rethrown, which CloseMainForm relies on.
                if (App.browserBackObj != null)
                    App.browserBackObj.CloseAll();
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        public void getPoster(IJavascriptCallback onsuccess = null)
        {
            try
            {
                // Posters are loaded only when there is a callback to receive them, and failures
                // are only logged.
                if (onsuccess != null)
                {
                    List<Poster> listPoster = UserHelper.getPoster();
                    string jsonText = JsonConvert.SerializeObject(listPoster);
                    onsuccess.ExecuteAsync(jsonText);
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);
            }
        }

        /// <summary>
        /// 更新匹配设置项
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="successback"></param>
        /// <param name="errorBack"></param>
        /// <returns></returns>
        public string updateSetting(string sql, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            string results;

            try
            {
                // The SQL text from the page runs as given. Its result string is both returned to
                // the caller and passed to the success callback.
                results = SQLiteHelper.ExecuteReader(sql);
                if (successback != null)
                {
                    // The callback runs on a separate task and is disposed after use, so it cannot
                    // be invoked again. UserHelper.UpdateSetinng() supplies its second argument.
                    Task.Factory.StartNew(async () =>
                    {
                        using (successback)
                        {
                            await successback.ExecuteAsync(results, UserHelper.UpdateSetinng());
                            // The second screen reloads its settings only after the page's
                            // callback has completed.
                            if (App.browserBackObj != null)
                                App.browserBackObj.Reload_FromUpSetting();
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // The error is packed as a small JSON object with HResult and message. Line breaks
                // are removed so the page can parse it on one line.
                results = "{\"code\":\"" + ex.HResult + "\",\"message\":\"" + ex.Message + "\"}";
                results = results.Replace("\r\n", "");
                if (errorBack != null)
                {
                    Task.Factory.StartNew(async () =>
                    {
                        using (errorBack)
                        {
                            await errorBack.ExecuteAsync(results);
                        }
                    });
                }

                // After queuing errorBack, the exception is rethrown, so the caller also sees the
                // failure and nothing is returned.
                throw ex;
            }

            return results;
        }

        public void switchUser(IJavascriptCallback onsuccess = null, IJavascriptCallback onfail = null)
        {
            try
            {
                Log.WriterExceptionLog("switchUser");
                // The user database is moved aside before the main page reloads, so the reloaded
                // page starts without the previous user's data.
                SQLiteHelper.MoveUserDb();
                App.browserShowObj.Reload();
                if (onsuccess != null)
                {
                    onsuccess.ExecuteAsync("success");
                }
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog(ex.Message);

                if (onfail != null)
                {
                    onfail.ExecuteAsync(ex.Message);
                }
            }
        }

        #region 

        /// <summary>
        /// 数据清理
        /// </summary>
        /// <param name="clearDateTime">清理截止时间，会清除小于该时间的数据</param>
        /// <param name="successback"></param>
        /// <param name="errorBack"></param>
        public void DataClear(string clearDateTime, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            try
            {
                // The text is parsed with Convert.ToDateTime, using the current culture.
                // Unparsable text throws FormatException and goes to errorBack, while a null
                // string becomes DateTime.MinValue.
                dataClearing.Execute(Convert.ToDateTime(clearDateTime));
                this.onExecuteJSCallback(successback, "success");
            }
            catch (Exception dc_ex)
            {
                Log.WriterExceptionLog("DataClearing.Execute error:" + dc_ex.Message);
                this.onExecuteJSCallback(errorBack, dc_ex.Message);
            }
        }

        /// <summary>
        /// 检查数据库健康状态
        /// </summary>
        /// <param name="successback"></param>
        /// <param name="errorBack"></param>
        public void CheckDBHealth(IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            try
            {
                // The health result is sent as the strings "true" or "false" rather than a
                // boolean.
                var dbhealth = dataClearing.CheckDBHealth();
                this.onExecuteJSCallback(successback, dbhealth ? "true" : "false");
            }
            catch (Exception ex)
            {
                Log.WriterExceptionLog("CheckDBHealth error：" + ex.Message);
                //出错也设置为true，让客户端重新生产数据库
                this.onExecuteJSCallback(errorBack, "true");
            }
        }

        /// <summary>
        /// 数据保存时长
        /// </summary>
        public DateTime DataStorageDurationDateTime
        {
            get
            {
                try
                {
                    // Converts the stored day count into a cutoff. For example, a duration of 30
                    // gives the moment 30 days before now; if reading the duration throws, the
                    // default duration is used instead.
                    return DateTime.Now.AddDays(dataClearing.DataStorageDuration * -1);
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog("DataStorageDuration error：" + ex.Message);
                    return DateTime.Now.AddDays(dataClearing.DefaultDataStorageDuration * -1);
                }
            }
        }

        /// <summary>
        /// 数据保存时长
        /// </summary>
        public int DataStorageDuration
        {
            get
            {
                try
                {
                    // Falls back to the default day count when reading the stored value throws, so
                    // the getter itself never throws.
                    return dataClearing.DataStorageDuration;
                }
                catch (Exception ex)
                {
                    Log.WriterExceptionLog("DataStorageDuration error：" + ex.Message);
                    return dataClearing.DefaultDataStorageDuration;
                }
            }
        }

        public void SetDataStorageDuration(int days, IJavascriptCallback successback = null, IJavascriptCallback errorBack = null)
        {
            try
            {
                // The new value goes on the shared dataClearing instance, so later DataClear,
                // duration and cutoff reads from any Notify use it.
                dataClearing.DataStorageDuration = days;
                this.onExecuteJSCallback(successback, "success");
            }
            catch (Exception ex)
            {
                this.onExecuteJSCallback(errorBack, ex.Message);
                Log.WriterExceptionLog("SetDataStorageDuration error：" + ex.Message);
            }
        }

        /// <summary>
        /// Skips null callbacks and does not await the JavaScript call, so callers continue before
        /// the page handles the message.
        /// </summary>
        private void onExecuteJSCallback(IJavascriptCallback jsCallback, string responseMessage)
        {
            if (jsCallback != null)
            {
                jsCallback.ExecuteAsync(responseMessage);
            }
        }

        #endregion
    }
}
