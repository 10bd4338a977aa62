using System.Collections.Generic;
using System.Data;

namespace TInsp.Portal.Common
{
    /// <summary>
    /// What a data provider answers: the rows when there are any, and the messages.
    /// </summary>
    public class OutputParams
    {
        public bool IsDataAvailable;
        public DataSet Dataset;
        public int ItemsCount;
        public List<Message> Messages;
    }
}
