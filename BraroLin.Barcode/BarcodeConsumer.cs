using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BraroLin.Barcode {
    /// <summary>
    /// Put on a form and set Owner to it: each scan made while that form is active raises
    /// BarcodeRead on the form's UI thread.
    /// </summary>
    public class BarcodeConsumer : Component {
        private static readonly List<BarcodeConsumer> _consumers = new List<BarcodeConsumer>();

        private Form _owner;

        public event EventHandler<BarcodeReadEventArgs> BarcodeRead;

        public BarcodeConsumer() {
        }

        public BarcodeConsumer(IContainer container) {
            container.Add(this);
        }

        /// <summary>
        /// The form whose scans this consumer takes. Null stops the scans.
        /// </summary>
        public Form Owner {
            get { return _owner; }
            set {
                lock (_consumers) {
                    _owner = value;
                    _consumers.Remove(this);
                    if (value != null) {
                        _consumers.Add(this);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                Owner = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Called on the reader's thread. The active form is chosen on the UI thread, that of the
        /// form given an Owner last.
        /// </summary>
        internal static void Dispatch(string barcode) {
            Form form = null;
            lock (_consumers) {
                _consumers.RemoveAll(delegate(BarcodeConsumer c) { return c._owner.IsDisposed; });
                for (int i = _consumers.Count - 1; form == null && i >= 0; i--) {
                    if (_consumers[i]._owner.IsHandleCreated) {
                        form = _consumers[i]._owner;
                    }
                }
            }
            if (form != null) {
                form.BeginInvoke(new MethodInvoker(delegate { Deliver(barcode); }));
            }
        }

        private static void Deliver(string barcode) {
            Form active = GetActiveForm();
            List<BarcodeConsumer> targets;
            lock (_consumers) {
                targets = _consumers.FindAll(delegate(BarcodeConsumer c) { return c._owner == active; });
            }
            foreach (BarcodeConsumer consumer in targets) {
                EventHandler<BarcodeReadEventArgs> handler = consumer.BarcodeRead;
                if (handler != null) {
                    handler(consumer, new BarcodeReadEventArgs(barcode));
                }
            }
        }

        /// <summary>
        /// Without a window manager (X without one, as under Xvfb) no form is ever activated:
        /// then the active form is the last opened form that is shown and not blocked by a dialog.
        /// </summary>
        private static Form GetActiveForm() {
            Form active = Form.ActiveForm;
            if (active == null) {
                foreach (Form form in Application.OpenForms) {
                    if (form.Visible && form.Enabled) {
                        active = form;
                    }
                }
            }
            return active;
        }
    }
}
