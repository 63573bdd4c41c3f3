/*
 * Starts, stops and detects a background server process. XnetServerStart first calls
 * IfServerIsRunning. Only when no process named X_Net_Windows exists does it read the server's
 * folder and file name from the [common] section of config.ini under the common application-data
 * folder, join them and launch that file with a hidden window. XnetServerClose kills every process
 * with that name. The class keeps no state between calls, and the process name is the only link
 * between the methods, whatever file name the ini supplies.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;   //使用地区编码类Encoding需包含的命名空间
using System.Diagnostics;

namespace XNetAPI
{
    public class Serve
    {
        #region 调用庫函
        #region 写入/读取ini
        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string section, string key,string val,string filePath);   //调用库kernel32.dll中的相应函数
                                                                                                                       //name是索引，ini中用[索引]表示。
                                                                                                                       //key是索引下的具体项目名，ini中用如idx=5的格式表示。
                                                                                                                       //val是给这个项目写入值。
                                                                                                                       //最后is的位置申明了ini文件所在的位置。

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,string key,string def, Byte[] retVal, 
                                                                            int size, string filePath);    //同理，此函数用于读取ini文件。

        /*  一个比较典型的ini文件格式如下：
            [section1]
            key1=values1
            key2=values2
            [section2]
            key1=values1
            key2=values2
            section中的两个方括号表示section，下面就是以key=values的形式表示的值。
            */
        #endregion
        #endregion
        #region 服務器操作函數
        public void XnetServerStart()
        {
            if (!IfServerIsRunning())
            {
                string server_name;
                // One buffer serves both ini reads; the API is given its upper bound, 65534, as
                // the size, so each value must fit that including its terminating zero.
                Byte[] tmpByte = new Byte[65535];
                int num;
                string iniSection = "common";      //根据ini的标识格式，common实际指“[common]”

                string iniSection_path = "serverPath";   //serverPath实际指“serverPath=路径”
                string iniSection_name = "serverName";    //serverName实际指“serverName=名字”
                string server_absolute_path;

                string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string iniFilePath = commonAppData + @"\XINJE\XNET\config.ini";    //读取ini文件，得到启动程序的绝对路径，路径中不含名称
                // The return value counts the characters copied, which for this ANSI call means
                // bytes, without the terminating zero.
                num = GetPrivateProfileString(iniSection, iniSection_path, null, tmpByte, tmpByte.GetUpperBound(0), iniFilePath);
                server_absolute_path = System.Text.Encoding.GetEncoding("GB2312").GetString(tmpByte);//读出来的是byte数组，应使用GB2312解码，因文本中有中文
                server_absolute_path = server_absolute_path.Substring(0, num);  //除开这个函数会返回65535字节长以外（因为空白字符串过长，导致byte数组长65535，编码后的string也会将空白一起读入）。
                                                                                //所以需要到停止读取字符的位置，实际就是长度为read in的字符数
                for (int i = 0; i < server_absolute_path.Length; i++)
                {
                    // Because num counts bytes while the decoded string counts characters, each
                    // two-byte GB2312 character leaves one zero inside the cut. For the path
                    // D:\工具, num is 7 and the cut text is D:\工具 followed by two zeros; the loop
                    // finds the zero at index 5, sees only zeros after it and cuts there.
                    if (server_absolute_path[i] == 0x00)  //去除末尾空白字符
                    {
                        int j = i;
                        for (; j < server_absolute_path.Length; j++)
                        {
                            if (server_absolute_path[j] != 0x00)
                            {
                                i = j;
                                break;
                            }
                        }
                        if (j == server_absolute_path.Length)
                        {
                            server_absolute_path = server_absolute_path.Substring(0, i);
                            break;
                        }
                    }
                }

                // The name may be shorter than the path. Without clearing, leftover path bytes
                // past the new terminator could fall inside the cut and survive TrimEnd, which
                // removes only zeros.
                Array.Clear(tmpByte, 0, 65535); //记得每次使用完tmpByte清理掉缓存
                num = GetPrivateProfileString(iniSection, iniSection_name, null, tmpByte, tmpByte.GetUpperBound(0), iniFilePath);
                server_name = System.Text.Encoding.GetEncoding("GB2312").GetString(tmpByte);
                // num counts bytes, so a name with two-byte characters keeps zeros past the cut;
                // they are trimmed.
                server_name = server_name.Substring(0, num).TrimEnd('\0');

                // The path value holds no file name, so a backslash joins the two.
                server_absolute_path = server_absolute_path + "\\" + server_name;
                ProcessStartInfo t = new ProcessStartInfo(server_absolute_path);
                t.WindowStyle = ProcessWindowStyle.Hidden;
                // The started process is not awaited, and the check at the top is the only guard
                // against starting a second copy.
                Process.Start(t);
            }
        }
        public void XnetServerClose() //強行關掉服务器
        {
            // Every process with this name is killed, including ones not started by
            // XnetServerStart.
            Process[] p = Process.GetProcessesByName("X_Net_Windows");
            foreach (Process t in p)
            {
                if (t.ProcessName == "X_Net_Windows")
                {
                    t.Kill(); //kill掉就行了
                }
            }
        }
        /// <summary>
        /// Returns true as soon as one matching process is found; process names carry no .exe
        /// extension.
        /// </summary>
        public bool IfServerIsRunning()
        {
            Process[] p = Process.GetProcessesByName("X_Net_Windows");   //判断Xnet服务器是否已经启动（后台运行）
            foreach (Process t in p)
            {
                if (t.ProcessName == "X_Net_Windows")
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }

}
