/*
 * Declares an attribute that can go on any target and carries an optional remarks string, which
 * only the constructor sets because the setter is private.
 */
using System;

namespace SysaVo.WinForms.Internal {
    [AttributeUsage(AttributeTargets.All)]
    public sealed class HiddenAPIAttribute : Attribute {
        private string remarks;

        public HiddenAPIAttribute() {
        }

        public HiddenAPIAttribute(string remarks) {
            Remarks = remarks;
        }

        public string Remarks {
            get {
                return this.remarks;
            }
			private set {
                this.remarks = value;
            }
        }
    }
}
