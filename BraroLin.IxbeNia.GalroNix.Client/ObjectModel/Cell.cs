namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel {
    internal class Cell {
        private AppModel mobjModel;
        private bool mbolDirty;

        private long mlngID;
        private string mstrName;
        private string _cellBarcode;

        /// <summary>
        /// The owner model is required for the Dirty setter, which calls it.
        /// </summary>
        internal Cell(AppModel owner, long ID, string name, string cellBarcode) {
            mobjModel = owner;
            mlngID = ID;
            mstrName = name;
            _cellBarcode = cellBarcode;
        }

        internal long ID {
            get { return mlngID; }
        }

        /// <summary>
        /// Setting this also calls CacheKeepAlive on the owning model, so the modified cell stays
        /// in the application's cache until the flag is cleared; only code inside Cell can set it.
        /// </summary>
        public bool Dirty {
            get { return mbolDirty; }
            private set {
                mbolDirty = value;
                mobjModel.CacheKeepAlive(this, value);
            }
        }

        public string Name {
            get { return mstrName; }
        }
        public string CellBarcode {
            get { return _cellBarcode; }
        }
        /// <summary>
        /// Lists and pickers show the location name.
        /// </summary>
        public override string ToString() {
            return mstrName;
        }
    }
}
