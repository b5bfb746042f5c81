/*
 * Event arguments that hand one received script string, set once in the constructor and read-only
 * afterwards, to subscribers.
 */
using System;

namespace PriteTor.BI3D.Revit.Addin.MainWindow.External.BrowserConnector {
    // ブラウザから受信したスクリプト (JSON) を運ぶイベント引数
    public class MessageReceivedEventArgs : EventArgs {
        public string Script { get; }

        public MessageReceivedEventArgs(string script) {
            Script = script;
        }
    }
}
