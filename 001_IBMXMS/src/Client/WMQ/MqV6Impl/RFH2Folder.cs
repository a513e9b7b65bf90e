using System;

namespace IBM.XMS.Client.WMQ.MqV6Impl
{
    /// <summary>
    /// One named folder of an MQRFH2 header, rendered as &lt;name&gt;content&lt;/name&gt;.
    /// </summary>
    internal class RFH2Folder
    {
        private string name;
        private string content;

        internal RFH2Folder(string name, string content)
        {
            this.name = name;
            this.content = content;
        }

        internal string Render()
        {
            return "<" + name + ">" + content + "</" + name + ">";
        }

        public override string ToString()
        {
            return Render();
        }
    }
}
