/*
 * Describes one section of a grouped ListView: a display name for the header and a short name for
 * the jump list. Static groups are predefined for a catch-all `*`, a numeric `#`, the letters A to
 * Z, and `#` followed by A to Z. The two lists are built on first access and then reused, and the
 * combined list holds the very same `#` instance as Number and the same letter instances as
 * Alphabets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MivoTro.Core
{
    public class ListViewItemGroup
    {
        #region Fields & properties

        /// <summary>
        /// Single shared instances, so code that compares groups by reference, such as the
        /// DefaultGroup setter of ListViewItemGroupingSource, sees the same group on every read.
        /// </summary>
        private static ListViewItemGroup _other = new ListViewItemGroup("*");
        /// <summary>
        /// ListView item group name for unexpected category group.
        /// </summary>
        public static ListViewItemGroup Other
        {
            get { return _other; }
        }

        private static ListViewItemGroup _number = new ListViewItemGroup("#");
        /// <summary>
        /// ListView item group name for numeric category group.
        /// </summary>
        public static ListViewItemGroup Number
        {
            get { return _number; }
        }

        private static ReadOnlyCollection<ListViewItemGroup> _alphabets = null;
        /// <summary>
        /// Available ListView item groups for alphabets `A`-`Z`.
        /// </summary>
        public static ReadOnlyCollection<ListViewItemGroup> Alphabets
        {
            get
            {
                if (_alphabets == null)
                {
                    // Built on the first read and kept in the static field, so every later read
                    // returns the same 26 instances in order A to Z.
                    _alphabets = new ReadOnlyCollection<ListViewItemGroup>(
                        new List<ListViewItemGroup>() { 
                            new ListViewItemGroup("A"), new ListViewItemGroup("B"), new ListViewItemGroup("C"), new ListViewItemGroup("D"),
                            new ListViewItemGroup("E"), new ListViewItemGroup("F"), new ListViewItemGroup("G"), new ListViewItemGroup("H"),
                            new ListViewItemGroup("I"), new ListViewItemGroup("J"), new ListViewItemGroup("K"), new ListViewItemGroup("L"),
                            new ListViewItemGroup("M"), new ListViewItemGroup("N"), new ListViewItemGroup("O"), new ListViewItemGroup("P"),
                            new ListViewItemGroup("Q"), new ListViewItemGroup("R"), new ListViewItemGroup("S"), new ListViewItemGroup("T"),
                            new ListViewItemGroup("U"), new ListViewItemGroup("V"), new ListViewItemGroup("W"), new ListViewItemGroup("X"),
                            new ListViewItemGroup("Y"), new ListViewItemGroup("Z")
                        }
                    );
                }
                return _alphabets;
            }
        }

        private static ReadOnlyCollection<ListViewItemGroup> _numbersAlphabets = null;
        /// <summary>
        /// Available ListView item groups for numeric `#` and alphabets `A`-`Z`.
        /// </summary>
        public static ReadOnlyCollection<ListViewItemGroup> NumbersAlphabets
        {
            get
            {
                if (_numbersAlphabets == null)
                {
                    // Number first, then the 26 letters through Alphabets, giving 27 groups; this
                    // read also builds Alphabets if no earlier read has.
                    var list = new List<ListViewItemGroup>() { Number };
                    list.AddRange(Alphabets);
                    _numbersAlphabets = new ReadOnlyCollection<ListViewItemGroup>(list);
                }
                return _numbersAlphabets;
            }
        }

        #region Properties

        /// <summary>
        /// Never null or empty after construction. ListViewItemGroupingSource keys its group lookup
        /// by it, so two groups with equal display names collide there.
        /// </summary>
        public string DisplayName { get; private set; }

        public string ShortName { get; private set; }

        #endregion
        #endregion

        #region Constructors

        public ListViewItemGroup(string displayName)
        {
            if (displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }
            if (displayName.Length <= 0)
            {
                throw new ArgumentException("Empty string not allowed.", "displayName");
            }

            DisplayName = displayName;
            // The first character of the display name, e.g. "Apple" gives "A" and "#" gives "#";
            // the length check above ensures Substring has a character to take.
            ShortName = DisplayName.Substring(0, 1);
        }

        /// <summary>
        /// Lets the short name differ from the display name's first character; both strings are
        /// rejected when null or empty.
        /// </summary>
        public ListViewItemGroup(string displayName, string shortName)
        {
            if (displayName == null)
            {
                throw new ArgumentNullException("displayName");
            }
            if (displayName.Length <= 0)
            {
                throw new ArgumentException("Empty string not allowed.", "displayName");
            }
            if (shortName == null)
            {
                throw new ArgumentNullException("shortName");
            }
            if (shortName.Length <= 0)
            {
                throw new ArgumentException("Empty string not allowed.", "shortName");
            }

            DisplayName = displayName;
            ShortName = shortName;
        }

        #endregion
    }
}
