/*
 * Keeps two parallel lists, structs in a StructList and settings in an AppendOnlyList, filled
 * together by Add and emptied together by Clear so that index i in each refers to the same entry.
 * Count is taken from the struct list alone.
 */
namespace SeldaVik.Core.Collections
{
    public class StructSettingsList<TStruct, TSettings> where TStruct : struct
    {
        private StructList<TStruct> structList;
        private AppendOnlyList<TSettings> settingsList;
        public StructList<TStruct> Items => this.structList;
        public AppendOnlyList<TSettings> Settings => this.settingsList;

        public StructSettingsList()
        {
            this.structList = new StructList<TStruct>();
            this.settingsList = new AppendOnlyList<TSettings>();
        }

        public int Count => this.structList.Count;

        /// <summary>
        /// Both accessors index their lists directly; ItemAt follows StructList's indexer, which is
        /// bounded by array length rather than Count.
        /// </summary>
        public TStruct ItemAt(int i)
        {
            return this.structList[i];
        }

        public TSettings SettingsAt(int i)
        {
            return this.settingsList[i];
        }

        public StructSettingsList(int initialCapacity)
        {
            this.structList = new StructList<TStruct>(initialCapacity);
            this.settingsList = new AppendOnlyList<TSettings>(initialCapacity);
        }

        public void Clear()
        {
            this.structList.Clear();
            this.settingsList.Clear();
        }

        public void Add(ref TStruct item, TSettings settings)
        {
            // The struct is added before the settings; the ref saves a copy at the call, but
            // StructList.Add still takes the struct by value.
            this.structList.Add(item);
            this.settingsList.Add(settings);
        }

        public void Add(TStruct item, TSettings settings)
        {
            this.Add(ref item, settings);
        }
    }
}
