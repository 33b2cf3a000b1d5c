/*
 * Provides the shared wire format for the query and setting classes: STX and ETX bytes frame a
 * message, each field is an ASCII title followed by its value, and a 0xff byte ends each value.
 * AddString appends ASCII bytes for outgoing frames. ConvertFromRcvItem reads incoming ones by
 * finding the first occurrence of a title and returning the text up to the next terminator.
 */
using System.Collections.Generic;
using System.Text;


namespace Norvilia.Services
{
    public class AsRmipUdpManager
    {
        //プロトコル定義
        protected readonly byte UDP_PRTCL_STX = 0x02;
        /// <summary>
        /// Ends each field value; GetContent reads a value up to the first such byte after its
        /// title.
        /// </summary>
        protected readonly byte UDP_PRTCL_TERMINAL = 0xff;
        protected readonly byte UDP_PRTCL_ETX = 0x03;

        protected readonly string UDP_PRTCL_MAC = "MAC:";
        protected readonly string UDP_PRTCL_IPADR = "IPADR:";
        protected readonly string UDP_PRTCL_MASK = "MASK:";
        protected readonly string UDP_PRTCL_GATEWAY = "GATEWAY:";
        protected readonly string UDP_PRTCL_NAME = "NAME:";


        protected void AddString(List<byte> list, string str)
        {
            // One byte per character, which lets title.Length below serve as a byte offset.
            var bytes = Encoding.ASCII.GetBytes(str);
            for (int i = 0; i < bytes.Length; ++i)
            {
                list.Add(bytes[i]);
            }
        }


        //titleで識別した項目先の内容を文字列で取得する
        protected bool ConvertFromRcvItem(string title, byte[] src, out string dst)
        {
            dst = "";

            // The search covers the whole datagram, so fields may appear in any order, and only
            // the first match of a title counts.
            int startIdx = FindInByteArray(src, title);
            if (startIdx < 0)
            {
                return false;
            }

            // Example: in bytes "xMAC:aa" followed by 0xff, "MAC:" is found at 1, so the value
            // starts at 5 and ends before the terminator at 7, giving "aa".
            startIdx += title.Length;
            return GetContent(src, startIdx, out dst);
        }


        //バイト配列から最初に該当した目的の文字列の先頭番地
        private int FindInByteArray(byte[] src, string target)
        {
            int srcIdx = 0;

            byte[] bytes = Encoding.ASCII.GetBytes(target);
            // Each pass jumps to the next byte equal to the target's first byte, then checks the
            // whole target from there.
            while (srcIdx < src.Length)
            {
                //最初に一致するindexを探す
                int fitIdx = -1;
                for (int i = srcIdx; i < src.Length; ++i)
                {
                    if (src[i] == bytes[0])
                    {
                        //上記の文字列を先頭として
                        fitIdx = i;
                        break;
                    }
                }
                if (fitIdx < 0)
                {
                    break;
                }

                //残りすべてが一致していれば目的の文字列
                bool isFit = true;
                // Compares the target byte by byte from the candidate position; the first mismatch
                // rejects that start.
                for (int i = 0; i < bytes.Length; ++i)
                {
                    if (bytes[i] != src[i + fitIdx])
                    {
                        isFit = false;
                        break;
                    }
                }
                // On a mismatch the search resumes one byte past the failed candidate, so
                // overlapping starts are still tried.
                if (isFit)
                {
                    return fitIdx;
                }

                //ダメならさらに残りを続ける
                srcIdx = fitIdx + 1;
            }

            return -1;
        }

        private bool GetContent(byte[] src, int start, out string dst)
        {
            dst = "";

            //end番地の探索
            bool isFindEnd = false;
            int end = start;

            // Looks only forward from start, so a terminator that belongs to an earlier field
            // cannot end this value.
            for (; end < src.Length; ++end)
            {
                if (src[end] == UDP_PRTCL_TERMINAL)
                {
                    isFindEnd = true;
                    break;
                }
            }

            //終端が見つからなければ破綻している
            if (!isFindEnd)
            {
                return false;
            }

            //終端があればstartからendの手前までを取得
            dst = Encoding.ASCII.GetString(src, start, end - start);
            // A terminator right after the title gives an empty string and still counts as
            // success.
            return true;
        }
    }
}
