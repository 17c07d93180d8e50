/*
 * Holds the shared list of next-page link texts that GetUniqueXpath compares an element's whole
 * text against.
 */
using System.Collections.Generic;
using Gecko;

namespace LpBrowser.FireFox
{
    public class CustomizedDic
    {
        static List<string> _nextPageDic; //翻页按钮关键字字典

        public static List<string> NextPageDic
        {
            get
            {
                // Built on first read; every later read returns that same mutable list.
                if (_nextPageDic == null)
                {
                    _nextPageDic = new List<string>() {
                        "下一页","下一页>","下一页 >","下一页>>","下一页 >>","[下一页]",
                        "后页","后一页",">",">>","Next","next","next page","Next Page"};
                }
                return _nextPageDic;
            }
        }
    }
}
