/*
 * Orders declarations by a priority, then by Id using string.Compare, so commands and properties
 * sort in one list. GetPriority uses SortOrder for a UserCommand, ColumnIndex for a
 * Context.Property and 0 for anything else. Callers share the static Default instance because the
 * constructor is protected.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
    internal class DeclarationComparer : IComparer<IContexerDeclaration>
    {
        protected DeclarationComparer()
        {
        }

        public int Compare(IContexerDeclaration x, IContexerDeclaration y)
        {
            int num = GetPriority(x);
            int value = GetPriority(y);
            if (num != value)
            {
                return num - value;
            }

            return string.Compare(x.Id, y.Id);
        }

        private int GetPriority(IContexerDeclaration declaration)
        {
            if (declaration is UserCommand)
            {
                return (declaration as UserCommand).SortOrder;
            }
            if (declaration is Context.Property)
            {
                return (declaration as Context.Property).ColumnIndex;
            }
            return 0;
        }

        internal static DeclarationComparer Default = new DeclarationComparer();
    }
}
