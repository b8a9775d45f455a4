/*
 * Holds one category entry with its text, content address, icon, id and selection state, and can
 * announce selection changes.
 */
using DorreTor.Data;

namespace DorreTor.Api
{
    public class ApiCategory : NotifyBaseClass
    {
        public string name { get; set; }    //分类显示文本/内容

        public string url { get; set; }     //内容地址

        public string icon { get; set; }    //分类图标

        public int tid { get; set; }        //分类ID，搜索时调用的id

        public bool selected { get; set; }

        /// <summary>
        /// The selected setter raises nothing itself, so call this after changing selected to
        /// report the change.
        /// </summary>
        public void Notify()
        {
            this.NotifyPropertyChanged(p => p.selected);
        }
    }
}
