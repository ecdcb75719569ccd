/*
 * Holds an icon reference as a file path plus an icon index. It parses from and formats to the
 * comma-separated "path,index" text and compares instances by value.
 */
using System;

namespace taltaTro.Hurricane.InterOp.Windows
{
    public class ProgramIcon
    {
        /// <summary>
        /// Path is empty and index is 0; because == compares values, any new ProgramIcon() equals
        /// it.
        /// </summary>
        public static readonly ProgramIcon None = new ProgramIcon();

        private string path;
        private int index;

        public int Index { get { return index; } set { index = value; } }
        public string Path { get { return path; } set { path = value; } }

        public ProgramIcon(string path, int index)
        {
            this.path = path;
            this.index = index;
        }

        public ProgramIcon(string path)
        {
            this.path = path;
            this.index = 0;
        }

        public ProgramIcon()
        {
            this.path = String.Empty;
            this.index = 0;
        }

        public override string ToString()
        {
            return path + "," + index.ToString();
        }

        /// <summary>
        /// Surrounding quotes are stripped only when the whole string is quoted and is longer than
        /// three characters, and the text splits at the first comma. A quoted "C:\a.exe,2" gives
        /// path C:\a.exe and index 2, while C:\a.exe gives index 0. A non-numeric index makes
        /// Int32.Parse throw.
        /// </summary>
        public static ProgramIcon Parse(string regString)
        {
            if (regString == String.Empty)
                return new ProgramIcon("");

            if (regString.StartsWith(@"""") && regString.EndsWith(@""""))
                if (regString.Length > 3)
                    regString = regString.Substring(1, regString.Length - 2);

            int iconIndex = 0;
            int endIndex = regString.IndexOf(",");

            if (endIndex == -1)
                endIndex = regString.Length;
            else
                iconIndex = Int32.Parse(regString.Substring(endIndex + 1));

            return new ProgramIcon(regString.Substring(0, endIndex), iconIndex);
        }

        /// <summary>
        /// Two nulls are equal and a null never equals a non-null; otherwise path and index must
        /// both match.
        /// </summary>
        public static bool operator ==(ProgramIcon lv, ProgramIcon rv)
        {
            if (object.ReferenceEquals(lv, null) && object.ReferenceEquals(rv, null))
                return true;
            if (object.ReferenceEquals(lv, null) || object.ReferenceEquals(rv, null))
                return false;
            if (lv.path == rv.path && lv.index == rv.index)
                return true;
            return false;
        }

        public static bool operator !=(ProgramIcon lv, ProgramIcon rv)
        {
            return !(lv == rv);
        }

        public override bool Equals(object obj)
        {
            return (this == obj as ProgramIcon);
        }

        public override int GetHashCode()
        {
            // Built from the same path and index that equality compares.
            return ToString().GetHashCode();
        }
    }
}
