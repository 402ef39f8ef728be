using System;
using System.Text;
using System.Collections.Generic;
using FenveVo;

namespace CalriBex
{
    /// <summary>
    /// Data.cs
    /// The data which is passed is STI discovery request.
    /// DataObject from the service which sent the data packet
    /// </summary>
    class Data
    {
        #region Member Variables

        public string strName;
        public string strMessage;
        public Command cmdCommand;

        #endregion

        #region Constructor and Destructor
        public Data()
        {
            // Command.Null marks a request whose command has not been set yet.
            cmdCommand = Command.Null;
            strMessage = null;
            strName = null;
        }
        #endregion
        #region Methods
        /// <summary>        
        /// Converts the data as a stream of byte array
        /// </summary>
        /// <returns></returns>
        public byte[] ToByte()
        {
            List<byte> result = new List<byte>();
            //Adding the command first
            result.AddRange(BitConverter.GetBytes((int)cmdCommand));
            //Append the length of Name and StringMessage, in UTF-8 bytes as they are sent
            if (strName != null)
            {
                result.AddRange(BitConverter.GetBytes(Encoding.UTF8.GetByteCount(strName)));
            }
            else
            {
                result.AddRange(BitConverter.GetBytes(0));
            }
            if (strMessage != null)
            {
                result.AddRange(BitConverter.GetBytes(Encoding.UTF8.GetByteCount(strMessage)));
            }
            else
            {
                result.AddRange(BitConverter.GetBytes(0));
            }
            //Append the name
            if (strName != null)
            {
                result.AddRange(Encoding.UTF8.GetBytes(strName));
            }
            //Append the string message
            if (strMessage != null)
            {
                result.AddRange(Encoding.UTF8.GetBytes(strMessage));
            }
            return result.ToArray();
        }
        #endregion
    }
}
