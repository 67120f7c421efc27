// Stand-in for the SocialConnector plugin (the phone's share sheet), written for this project:
// it prints through EngineLoop.Log what would be shared, one line:
// "[share] text=... url=... image=PATH (N bytes)" (or "image=PATH (no image)").
using System.IO;
using UnityEngine;

namespace SocialConnector
{
    public class SocialConnector
    {
        public static void Share(string text, string url, string textureUrl)
        {
            string image = File.Exists(textureUrl) ? " (" + new FileInfo(textureUrl).Length + " bytes)" : " (no image)";
            EngineLoop.Log("[share] text=" + OneLine(text) + " url=" + OneLine(url) + " image=" + textureUrl + image);
        }

        // Line breaks (the game writes \r\n) are shown as \n so the share stays on one line.
        private static string OneLine(string s)
        {
            return s.Replace("\r\n", "\\n");
        }
    }
}
