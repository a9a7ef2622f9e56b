// Stand-in for a platform's local print component: the protocols, written from what the assistant's platform
// classes (src/Interface/*Print.cs, src/Data/*Command.cs) send and read. Every answer is computed from the request
// and goes back only on the connection the request came in on; nothing is pushed unasked. Families:
//   Cainiao  菜鸟/菜鸟缓存打印/小红书/拼多多/抖音/快手/得物: {cmd, requestID, task{taskID, preview, printer, documents}}
//   Jd       京东/美团: {orderType, version, key, parameters} -> one {key, success, status:"500", detailinfo}
//   Wph      唯品会: {cmd:"print"|"setPrinter", requestID, task{printParamDTO{documents}}}
//   Huawei   华为: {Cmd:"sendPrinterData", requestId, printDataList}
//   Sph      视频号: {command:"print", requestID, taskList, printer}
//   Akc      爱库存: one waybill's print data per message, answered by its logisticsNo
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SuperWebSocket;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrintComponents
{
    sealed class Component
    {
        readonly Plat plat;
        readonly object gate = new object();
        readonly HashSet<string> requests = new HashSet<string>();
        readonly Dictionary<string, (string printer, List<Doc> docs)> tasks = new Dictionary<string, (string, List<Doc>)>();
        readonly Dictionary<string, JObject> printerConfigs = new Dictionary<string, JObject>();
        static readonly string[] IdKeys = { "waybillNo", "waybillCode", "logisticsNo", "mailNo", "documentID", "printId", "taskID" };
        int sequence;

        public Component(Plat plat)
        {
            this.plat = plat;
        }

        public void OnMessage(WebSocketSession session, string text)
        {
            Program.Log("<- " + text);
            try
            {
                if (!(JToken.Parse(text) is JObject o)) throw new JsonException("not a JSON object");
                switch (plat.Family)
                {
                    case Family.Cainiao: Cainiao(session, o); break;
                    case Family.Jd: Jd(session, o); break;
                    case Family.Wph: Wph(session, o); break;
                    case Family.Huawei: Huawei(session, o); break;
                    case Family.Sph: Sph(session, o); break;
                    case Family.Akc: Akc(session, o); break;
                }
            }
            catch (Exception ex)
            {
                Program.Log("!! " + ex.Message);
                if (plat.Family == Family.Akc) Reply(session, new { code = "A0400", message = "请求格式错误: " + ex.Message, pushBackMessage = (object)null });
            }
        }

        static void Reply(WebSocketSession session, object answer)
        {
            var text = JsonConvert.SerializeObject(answer);
            Program.Log("-> " + text);
            session.Send(text);
        }

        static void Later(Action work) => Task.Run(() =>
        {
            try { work(); } catch (Exception ex) { Program.Log("!! " + ex); }
        });

        static string Str(JToken t, string key)
        {
            var v = (t as JObject)?[key];
            return v == null || v.Type == JTokenType.Null ? null : v.ToString();
        }

        static string IdKey(JToken t) => IdKeys.FirstOrDefault(k => !string.IsNullOrEmpty(Str(t, k)));

        /// <summary>
        /// The part of a document that holds its print data: its contents/printData/data, else all but its id.
        /// </summary>
        static JToken Payload(JToken d, params string[] except)
        {
            var key = new[] { "contents", "printData", "data", "printInfo" }.FirstOrDefault(k => (d as JObject)?[k] != null);
            return key != null ? d[key] : Doc.Without(d, except);
        }

        bool Taken(string id)
        {
            lock (gate) return id != null && requests.Contains(id);
        }

        void Take(string id)
        {
            lock (gate) if (id != null) requests.Add(id);
        }

        JObject Config(string printer)
        {
            lock (gate) return printer != null && printerConfigs.TryGetValue(printer, out var c) ? c : null;
        }

        /// <summary>
        /// Keeps a printer's configuration; null on success, else why not.
        /// </summary>
        string SetPrinter(JObject printer, out JObject stored)
        {
            stored = null;
            string name = Str(printer, "name");
            if (printer == null) return "printer为空";
            if (string.IsNullOrEmpty(name)) return "打印机名称为空";
            if (!Pages.Installed(name)) return "打印机不存在: " + name;
            lock (gate) printerConfigs[name] = stored = (JObject)printer.DeepClone();
            return null;
        }

        /// <summary>
        /// Prints the documents that have data, one page each, and marks every document success or failed.
        /// </summary>
        void PrintValid(string printer, string named, string job, List<Doc> docs, Action<Doc> pageDone = null)
        {
            var ok = docs.Where(d => d.Error == null).ToList();
            string error = printer == null ? "打印机不存在: " + named
                : ok.Count == 0 ? null
                : Pages.Print(printer, plat.Exe + "-" + job, ok, Config(printer), i => pageDone?.Invoke(ok[i]));
            foreach (var d in ok) d.Error = error;
            foreach (var d in docs) d.Status = d.Error == null ? "success" : "failed";
        }

        string Preview(string name, List<Doc> docs, string printer)
        {
            var ok = docs.Where(d => d.Error == null).ToList();
            foreach (var d in docs) d.Status = d.Error == null ? "rendered" : "failed";
            return ok.Count == 0 ? "" : Pages.WritePdf(name, ok, Config(printer));
        }

        static string FirstError(List<Doc> docs) => docs.FirstOrDefault(d => d.Error != null)?.Error;

        // ---------------------------------------------------------------- A. Cainiao-style
        void Cainiao(WebSocketSession s, JObject o)
        {
            string cmd = Str(o, "cmd"), req = Str(o, "requestID");
            bool dw = plat.Name == "得物";
            switch (cmd)
            {
                case "print":
                case "preview" when dw:
                    CainiaoPrint(s, o, cmd, req, dw);
                    return;
                case "getTaskStatus":
                    var ids = o["taskID"] is JArray a ? a.Select(x => x.ToString()).ToList() : new List<string> { Str(o, "taskID") ?? req };
                    List<object> found;
                    lock (gate)
                    {
                        found = ids.Where(id => id != null && tasks.ContainsKey(id)).Select(id => (object)new
                        {
                            taskID = id,
                            detailStatus = tasks[id].docs.Select(d => new { documentID = d.Id, status = d.Status, msg = d.Error ?? "", printer = tasks[id].printer }).ToList()
                        }).ToList();
                    }
                    Reply(s, new { cmd, requestID = req, status = found.Count > 0 ? "success" : "failed", msg = found.Count > 0 ? "" : "任务不存在: " + string.Join(",", ids), printStatus = found });
                    return;
                case "setPrinterConfig":
                    string error = SetPrinter(o["printer"] as JObject, out JObject stored);
                    Reply(s, new { cmd, requestID = req, status = error == null ? "success" : "failed", msg = error ?? "设置成功", printer = stored });
                    return;
                default:
                    Reply(s, new { cmd, requestID = req, status = "failed", msg = "不支持的命令: " + cmd });
                    return;
            }
        }

        void CainiaoPrint(WebSocketSession s, JObject o, string cmd, string req, bool dw)
        {
            var task = o["task"] as JObject ?? new JObject();
            string taskID = Str(task, "taskID") ?? req, named = Str(task, "printer"), printer = Pages.Resolve(named);
            bool preview = cmd == "preview" || (bool?)task["preview"] == true;
            var docs = (task["documents"] as JArray ?? new JArray())
                .Select((d, i) => Doc.Make(Str(d, "documentID"), i + 1, Doc.Without(d, "documentID"), (d as JObject)?["contents"])).ToList();
            string error = Taken(req) ? "requestID重复: " + req
                : docs.Count == 0 ? "documents为空"
                : printer == null && !preview ? "打印机不存在: " + named
                : dw && !preview ? FirstError(docs)
                : preview && docs.All(d => d.Error != null) ? docs[0].Error : null;
            if (error != null)
            {
                if (dw) Reply(s, new { cmd, requestID = req, status = "failed", msg = error, previewUrl = "" });
                else Reply(s, new { cmd = "print", requestID = req, taskID, status = "failed", msg = error, previewURL = "" });
                return;
            }
            Take(req);
            foreach (var d in docs) d.Status = d.Error == null ? "printing" : "failed";
            lock (gate) tasks[taskID ?? ""] = (printer ?? named, docs);
            if (preview)
            {
                string url = Pages.Url(Preview(taskID, docs, printer)), msg = string.Join("; ", docs.Where(d => d.Error != null).Select(d => d.Error));
                if (dw) Reply(s, new { cmd, requestID = req, status = "success", msg, previewUrl = url });
                else Reply(s, new { cmd = "print", requestID = req, taskID, status = "success", msg, previewURL = url, previewImage = new string[0] });
                return;
            }
            if (!dw) Reply(s, new { cmd = "print", requestID = req, taskID, status = "success", msg = "", previewURL = "" });
            Later(() => CainiaoNotify(s, req, taskID, printer, docs, dw));
        }

        /// <summary>
        /// Renders and prints, and tells the result as each platform's client reads it: 菜鸟/小红书 notify rendered then
        /// printed; 快手 partPrinted per page then printed; 拼多多 one PrintResultNotify; 抖音 one notify whose final
        /// state is rendered (DyPrint reads only that as done); 得物 one flat {cmd, requestID, status}.
        /// </summary>
        void CainiaoNotify(WebSocketSession s, string req, string taskID, string printer, List<Doc> docs, bool dw)
        {
            object Statuses(IEnumerable<Doc> list) => list.Select(d => new
            {
                documentID = d.Id,
                status = d.Status,
                msg = d.Error ?? (d.Status == "success" ? "打印成功" : "渲染完成"),
                detail = "",
                printer
            }).ToList();
            if ((plat.Name == "菜鸟" || plat.Name == "菜鸟缓存打印" || plat.Name == "小红书") && docs.Any(d => d.Error == null))
            {
                foreach (var d in docs) d.Status = d.Error == null ? "rendered" : "failed";
                Reply(s, new { cmd = "notifyPrintResult", printer, taskID, taskStatus = "rendered", msg = "", printStatus = Statuses(docs) });
            }
            Action<Doc> page = null;
            var last = docs.LastOrDefault(d => d.Error == null);
            if (plat.Name == "快手") page = d =>
            {
                if (d == last) return;
                d.Status = "success";
                Reply(s, new { cmd = "notifyPrintResult", printer, taskID, taskStatus = "partPrinted", msg = "", printStatus = Statuses(new[] { d }) });
            };
            PrintValid(printer, printer, taskID, docs, page);
            string error = FirstError(docs) ?? "";
            bool failed = docs.All(d => d.Error != null);
            if (dw)
            {
                Reply(s, new { cmd = "print", requestID = req, status = failed ? "failed" : "success", msg = error, previewUrl = "" });
                return;
            }
            Reply(s, new
            {
                cmd = plat.Name == "拼多多" ? "PrintResultNotify" : "notifyPrintResult",
                printer,
                taskID,
                requestID = req,
                taskStatus = failed ? "failed" : plat.Name == "抖音" ? "rendered" : "printed",
                msg = error,
                previewURL = "",
                printStatus = Statuses(docs)
            });
        }

        // ---------------------------------------------------------------- B. JD-style (京东, 美团)
        void Jd(WebSocketSession s, JObject o)
        {
            string key = Str(o, "key"), type = Str(o, "orderType") ?? "";
            bool preview = type.StartsWith("PRE_View", StringComparison.OrdinalIgnoreCase);
            var p = (o["parameters"] is JValue v && Doc.TryParse(v.ToString(), out JToken parsed) ? parsed : o["parameters"]) as JObject ?? new JObject();
            List<Doc> docs;
            if (p["contents"] is JArray contents)
            {
                // version 2: one page per content
                docs = contents.Select((c, i) => Doc.Make(key + "#" + (i + 1), i + 1, c, (c as JObject)?["printData"])).ToList();
            }
            else if (p["printData"] is JArray data)
            {
                // version 1: one page per printData entry, with the customData at the same position
                var custom = p["customData"] as JArray;
                docs = data.Select((d, i) => Doc.Make(key + "#" + (i + 1), i + 1,
                    new JObject { ["printData"] = d, ["customData"] = custom != null && i < custom.Count ? custom[i] : JValue.CreateNull() }, d)).ToList();
            }
            else
            {
                var shown = Doc.Without(p, "printName", "printer");
                docs = new List<Doc> { Doc.Make(key + "#1", 1, shown, shown) };
            }
            string named = Str(p, "printName") ?? Str(p, "printer"), printer = Pages.Resolve(named);
            Later(() =>
            {
                string imgpath = "";
                if (preview) imgpath = Preview(key, docs, printer);
                else PrintValid(printer, named, key, docs);
                int n = docs.Count, good = docs.Count(d => d.Error == null);
                Reply(s, new
                {
                    key,
                    code = good > 0 ? "200" : "400",
                    success = good > 0 ? "true" : "false",
                    message = n == 0 ? "打印内容为空" : FirstError(docs) ?? (preview ? "预览成功" : "打印成功"),
                    status = "500",
                    content = "",
                    detailinfo = new
                    {
                        total = n + "-" + good,
                        detail = docs.Select((d, i) => new { seq = i + 1, msg = d.Error ?? "success" }).ToList(),
                        errors = docs.Select((d, i) => new { seq = i + 1, msg = d.Error }).Where(e => e.msg != null).ToList(),
                        imgdata = "",
                        imgpath,
                        // JdPrint copies imgpath and serves it itself; MtPrint shows imgurl.
                        imgurl = plat.Name == "美团" && imgpath != "" ? Pages.Url(imgpath) : ""
                    }
                });
            });
        }

        // ---------------------------------------------------------------- C. 唯品会
        void Wph(WebSocketSession s, JObject o)
        {
            string cmd = Str(o, "cmd"), req = Str(o, "requestID");
            if (cmd == "setPrinter")
            {
                string err = SetPrinter(o["printer"] as JObject, out JObject stored);
                Reply(s, new { cmd, code = err == null ? "200" : "400", msg = err ?? "设置成功", requestID = req, printer = stored });
                return;
            }
            if (cmd != "print")
            {
                Reply(s, new { cmd, code = "400", msg = "不支持的命令: " + cmd, requestID = req });
                return;
            }
            var task = o["task"] as JObject ?? new JObject();
            string trace = Str(task, "traceId"), named = Str(task, "printerName"), printer = Pages.Resolve(named);
            bool preview = string.Equals(Str(task, "actionType"), "PREVIEW", StringComparison.OrdinalIgnoreCase);
            var list = task.SelectToken("printParamDTO.documents") as JArray ?? new JArray();
            var docs = list.Select((d, i) => { var k = IdKey(d); return Doc.Make(Str(d, k ?? ""), i + 1, Doc.Without(d, k), Payload(d, k)); }).ToList();
            string error = Taken(req) ? "requestID重复: " + req : docs.Count == 0 ? "documents为空" : printer == null && !preview ? "打印机不存在: " + named : null;
            if (error != null)
            {
                Reply(s, new { cmd, code = "400", msg = error, requestID = req, traceId = trace, details = new object[0] });
                return;
            }
            Take(req);
            Later(() =>
            {
                string url = "";
                if (preview) url = Pages.Url(Preview(req, docs, printer));
                else PrintValid(printer, named, req, docs);
                int good = docs.Count(d => d.Error == null);
                Reply(s, new
                {
                    cmd,
                    code = good > 0 ? "200" : "400",
                    msg = FirstError(docs) ?? (preview ? "预览成功" : "打印成功"),
                    requestID = req,
                    traceId = trace,
                    result = good + "/" + docs.Count,
                    previewURL = preview && good > 0 ? url : "",
                    details = docs.Select((d, i) => new { printId = Str(list[i], "printId") ?? "", row = i + 1, status = d.Error == null ? "success" : "failed", msg = d.Error ?? "success" }).ToList()
                });
            });
        }

        // ---------------------------------------------------------------- D. 华为
        void Huawei(WebSocketSession s, JObject o)
        {
            string cmd = Str(o, "Cmd"), req = Str(o, "requestId");
            if (cmd != "sendPrinterData")
            {
                Reply(s, new { Cmd = cmd, requestId = req, resultCode = "1", resultInfo = "不支持的命令: " + cmd });
                return;
            }
            var list = o["printDataList"] as JArray ?? new JArray();
            string named = Str(o, "printer") ?? list.Select(d => Str(d, "printerName") ?? Str(d, "printer")).FirstOrDefault(x => x != null);
            string printer = Pages.Resolve(named);
            var docs = list.Select((d, i) => { var k = IdKey(d); var shown = Doc.Without(d, k, "printer", "printerName"); return Doc.Make(Str(d, k ?? ""), i + 1, shown, Payload(shown)); }).ToList();
            // The answer carries no per-waybill result, so a job with one bad document prints nothing.
            string error = Taken(req) ? "requestId重复: " + req
                : docs.Count == 0 ? "printDataList为空"
                : printer == null ? "打印机不存在: " + named
                : FirstError(docs);
            if (error != null)
            {
                Reply(s, new { Cmd = cmd, requestId = req, resultCode = "1", resultInfo = error });
                return;
            }
            Take(req);
            Later(() =>
            {
                PrintValid(printer, named, req, docs);
                string err = FirstError(docs);
                Reply(s, new { Cmd = cmd, requestId = req, resultCode = err == null ? "0" : "1", resultInfo = err ?? "打印成功" });
            });
        }

        // ---------------------------------------------------------------- E. 视频号
        void Sph(WebSocketSession s, JObject o)
        {
            string cmd = Str(o, "command"), req = Str(o, "requestID");
            if (cmd != "print")
            {
                Reply(s, new { command = cmd, requestID = req, results = new object[0], msg = "不支持的命令: " + cmd });
                return;
            }
            if (Taken(req))
            {
                // A repeated requestID is refused with no results.
                Reply(s, new { command = cmd, requestID = req, results = new object[0] });
                return;
            }
            Take(req);
            var list = o["taskList"] as JArray ?? new JArray();
            string named = Str(o, "printer"), printer = Pages.Resolve(named);
            var docs = list.Select((t, i) => Doc.Make(Str(t, "taskID"), i + 1, Doc.Without(t, "taskID"), (t as JObject)?["printData"])).ToList();
            Later(() =>
            {
                PrintValid(printer, named, req, docs);
                Reply(s, new
                {
                    command = cmd,
                    requestID = req,
                    results = docs.Select((d, i) => new { taskID = Str(list[i], "taskID") ?? "", success = d.Error == null, failureReason = d.Error ?? "" }).ToList()
                });
            });
        }

        // ---------------------------------------------------------------- F. 爱库存
        void Akc(WebSocketSession s, JObject o)
        {
            string no = Str(o, "logisticsNo") ?? "", named = Str(o, "printer") ?? Str(o, "printerName"), printer = Pages.Resolve(named);
            int n;
            lock (gate) n = ++sequence;
            string requestId = Str(o, "requestId") ?? plat.Exe + "-" + n, taskId = Str(o, "taskId") ?? requestId;
            var doc = Doc.Make(no, n, Doc.Without(o, "logisticsNo", "printer", "printerName"), Doc.Without(o, "logisticsNo", "printer", "printerName", "requestId", "taskId"));
            string error = no.Length == 0 ? "缺少logisticsNo" : doc.Error;
            Later(() =>
            {
                var docs = new List<Doc> { doc };
                if (error == null)
                {
                    PrintValid(printer, named, no, docs);
                    error = doc.Error;
                }
                Reply(s, new
                {
                    code = error == null ? "00000" : "A0400",
                    message = error ?? "打印成功",
                    pushBackMessage = new { logisticsNo = no, requestId, taskId }
                });
            });
        }
    }
}
