/*
 * Sends a byte array to a robot over a serial port at 4800 baud, writing each byte as two
 * uppercase hexadecimal ASCII characters. Create rejects empty port names and builds the
 * downloader, whose constructor only configures the port. Download opens the port, sends a leading
 * zero byte, streams the data in groups with a pause after each full group, pads the last group
 * with zeros and closes the port. Progress goes to the listener in steps covering 0–5, 5–10, 10–95
 * and 95–100, and the method returns the two-character encodings of everything it sent, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using DorveNia;


namespace Downloader
{
    public class BinaryDownloader
    {
        //--------------------------------------------------
        //创建一个下载器对象
        //--------------------------------------------------
        protected BinaryDownloader(string portname)
        {

            // The port is only configured here; Download opens it and closes it on both success
            // and failure paths.
            _serialport = new SerialPort(portname, 4800, Parity.None, 8, StopBits.One);
            _serialport.RtsEnable = false;//机器人只有发送数据和地，所以要禁用RTS标志
            _serialport.WriteBufferSize=2;//只使用两个字节即可，以免加重传输负担

        }
        //--------------------------------------------------
        //调用此函数来获得一个下载器对象
        //--------------------------------------------------
        public static BinaryDownloader Create(string portname) 
        {
            // Only null or empty names are rejected, and the result is null rather than an
            // exception, so callers must check it. A name for a port that does not exist passes
            // here and fails later at Open.
            if (!CheckPortName(portname))
                return null;

            return new BinaryDownloader(portname);
        }
        //--------------------------------------------------
        //下载二进制数据到机器人
        //--------------------------------------------------
        public byte[] Download(byte[] binary, IProgressListener listener, uint iGroupLength,uint iGroupDelay)
        {
            List<byte> vDownloads = new List<byte>();

            //开始
            listener.Start();
            //初始化串口
            listener.StartStep(0, 5, "Initialize serial port...");
            try
            {
                _serialport.Open();
            }
            catch (Exception ex)
            {
                _serialport.Close();
                throw new Exception("Initialize serial port faild-" + ex.Message);
            }
            listener.FinishStep();

            //连接机器人
            listener.StartStep(5, 10, "Connect the robot");
            try
            {
                // The leading zero goes out as the characters "00" and is also recorded at the
                // start of the returned array.
                WriteByte(0x00);
                Thread.Sleep((int)iGroupDelay);//两个数据之间可以考虑稍微的延时
                vDownloads.AddRange(Encode(0x00));
            }
            catch (Exception ex)
            {
                _serialport.Close();
                throw new Exception("Connect faild-" + ex.Message);
            }
            listener.FinishStep();

            //下载到机器人
            listener.StartStep(10, 95, "Downloading");
            int iloop = 0;
            int iGroup=0;
            float percent=0.0f;
            string hex_code="";
            string hex_line="";
            foreach (byte by in binary)
            {
                // Progress is computed before the byte is sent, so for 4 bytes the listener sees
                // 0, 25, 50 and 75, never 100 inside this loop.
                percent = (float)iloop / (float)binary.Length *100;
                listener.SubProgress((int)percent);
                
                try
                {
                    WriteByte(by);
                    vDownloads.AddRange(Encode(by));
                    //生成十六进制的字符串
                    byte[] encode_byte = Encode(by);
                    hex_line = "";
                    hex_line += (char)(encode_byte[0]);
                    hex_line += (char)(encode_byte[1]);
                    hex_line += " ";
                    hex_code += hex_line;
                    
                }
                catch (Exception ex)
                {
                    _serialport.Close();
                    throw new Exception("Download failed-" + ex.Message);
                }
                iloop++;
                iGroup ++;
                //每组数据之后适当的延时
                if (iGroup==iGroupLength)
                {
                    Thread.Sleep((int)iGroupDelay);
                    iGroup = 0;
                    hex_code += " | \n\r";
                }
            }

            try
            {
                // The last group is filled up with zeros: in the 10-byte example two more "00"
                // pairs are sent. When the length is an exact multiple, iGroup is 0, so a whole
                // group of zeros is sent. An empty input also sends one full group of zeros.
                while (iGroup < iGroupLength)
                {
                    WriteByte(0x00);
                    vDownloads.AddRange(Encode(0x00));
                    iGroup++;
                }
                Thread.Sleep((int)iGroupDelay);
            }
            catch (Exception ex)
            {
                _serialport.Close();
                throw new Exception("Download failed-" + ex.Message);
            }
            listener.FinishStep();
            
            //关闭连接
            listener.StartStep(95, 100, "Close connect");
            listener.FinishStep();
            //结束
            listener.Finish();
            // The success path closes the port here, while each catch above closes it before
            // rethrowing.
            _serialport.Close();
            return vDownloads.ToArray();
        }
        //--------------------------------------------------
        //两个字节写入
        //--------------------------------------------------
        private void WriteByte(byte by)
        {
            if (_serialport.IsOpen)
            {
                // Both ASCII characters are written in one call. If the port is not open, nothing
                // is written and no error is raised.
                _serialport.Write(Encode(by), 0, 2);
            }
        }

        //--------------------------------------------------
        //一个字节编码，成两个字节
        //--------------------------------------------------
        private byte[] Encode(byte value)
        {
            byte[] btArr = new byte[2];
            // Example: 0x0A becomes "a", then "A", then is padded to "0A", giving the bytes for
            // '0' and 'A'.
            string str = Convert.ToString(value, 16).ToUpper();
            if (str.Length < 2)
            {
                str = "0" + str;
            }
            btArr[0] = (byte)str[0];
            btArr[1] = (byte)str[1];
            return btArr;
        }
        #region 静态函数和类成员
        //--------------------------------------------------
        //串口名称
        //--------------------------------------------------
        public static string[] PortNames
        {
            // Returns the port names the system reports at the time of the call.
            get { return SerialPort.GetPortNames(); }
        }
        //--------------------------------------------------
        //判断串口名称是否正确
        //--------------------------------------------------
        public static bool CheckPortName(string portname)
        {
            if (portname == null || portname.Length == 0)
                return false;
            return true;
        }
        #endregion

        /// <summary>
        /// This single port is shared by Download and WriteByte for this downloader instance.
        /// </summary>
        protected SerialPort _serialport;
    }

}
