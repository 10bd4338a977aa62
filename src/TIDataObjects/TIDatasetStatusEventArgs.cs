/*
 * Event data that carries one error text, ErrInfo.
 */
using System;

namespace TIDataObjects
{
    public class TIDatasetStatusEventArgs : EventArgs
    {
        public string ErrInfo;
    }
}
