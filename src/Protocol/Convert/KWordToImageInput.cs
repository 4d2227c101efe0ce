/*
 * Builds a KWordToImageInput from a JSON command. Any parse failure is logged and turns the whole
 * result into null instead of a partly filled object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pdfcore.Src.Log;
using System;
using System.Collections.Generic;

namespace Pdfcore.Src.Protocol.Convert
{
    class KWordToImageInput
    {
        public KCommandType cmd = KCommandType.none;
        public string source_path = "";
        public string target_path = "";
        public int offsetNo = 0;
        public List<int> pages = new List<int>();
        public static KWordToImageInput Parse(JObject json)
        {
            try
            {
                KWordToImageInput input = new KWordToImageInput();

                // A missing cmd, or one that names no KCommandType member, throws here, so Parse
                // returns null.
                input.cmd = (KCommandType)Enum.Parse(typeof(KCommandType), json.Value<string>("cmd"));
                input.source_path = json.Value<string>("source_path");
                input.target_path = json.Value<string>("target_path");
                // A missing offsetNo reads as 0 (Value<int> of a missing key is 0).
                input.offsetNo = json.Value<int>("offsetNo");
                JArray pages_Jarr = json.Value<JArray>("pages");
                if (pages_Jarr != null)
                {
                    // Each entry must be a plain value that converts to int; an array or object
                    // entry, or a non-numeric string, makes the whole parse fail.
                    foreach (JValue page in pages_Jarr)
                    {
                        input.pages.Add(page.Value<int>());
                    }
                }
                return input;
            }
            catch (Exception e)
            {
                KLog.WriteLog(e.ToString());
                return null;
            }
        }
    }
}
