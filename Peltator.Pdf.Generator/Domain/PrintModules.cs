/*
 * Keeps an ordered list of print modules that allows at most one IHeaderModule and at most one
 * IFooterModule. Add, Insert and the indexer setter first reject a second header or footer with
 * ArgumentException, then store the item and reorder. The reordering moves the header to index 0
 * and the footer right after it, or to index 0 when there is no header. Removal and Clear skip
 * reordering, because taking items out leaves the header and footer at the front.
 */
namespace Peltator.Pdf.Generator.Domain
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Xfinium.Pdf;

    public class PrintModules : IList<IPrintModule>
    {
        #region Attribut

        private List<IPrintModule> m_List;

        #endregion // Attribut

        #region Constructor

        public PrintModules()
        {
            this.m_List = new List<IPrintModule>();
        }

        #endregion // Constructor

        #region IList

        public int IndexOf(IPrintModule item)
        {
            return this.m_List.IndexOf(item);
        }

        public void Insert(int index, IPrintModule item)
        {
            // The item may not stay at the requested index, because Sort can move it or shift it
            // afterward.
            this.CheckForUniqueModul(item);
            this.m_List.Insert(index, item);
            this.Sort();
        }

        public void RemoveAt(int index)
        {
            this.m_List.RemoveAt(index);
        }

        public IPrintModule this[int index]
        {
            get { return this.m_List[index]; }
            set
            {
                // The check runs before the old item is replaced, so putting a new header over the
                // existing header at that index throws, since the old one still counts.
                this.CheckForUniqueModul(value);
                this.m_List[index] = value;
                this.Sort();
            }
        }

        #endregion // IList

        #region ICollection

        public void Add(IPrintModule item)
        {
            this.CheckForUniqueModul(item);
            this.m_List.Add(item);
            this.Sort();
        }

        public void Clear()
        {
            this.m_List.Clear();
        }

        public bool Contains(IPrintModule item)
        {
            return this.m_List.Contains(item);
        }

        public void CopyTo(IPrintModule[] array, int arrayIndex)
        {
            this.m_List.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return this.m_List.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(IPrintModule item)
        {
            return this.m_List.Remove(item);
        }

        #endregion // ICollection

        #region IEnumerable

        public IEnumerator<IPrintModule> GetEnumerator()
        {
            return this.m_List.GetEnumerator();
        }

        #endregion // IEnumerable

        #region IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.m_List.GetEnumerator();
        }

        #endregion // IEnumerable

        #region LocalMethod

        private void CheckForUniqueModul(IPrintModule item)
        {
            this.CheckAlreadyExits(item, typeof(IHeaderModule), "header");
            this.CheckAlreadyExits(item, typeof(IFooterModule), "footer");
        }

        private void CheckAlreadyExits(IPrintModule item, Type moduleType, string text)
        {
            // The interface is looked up by its simple name and must also equal the requested
            // type, so a same-named interface from another namespace does not match.
            if ((item.GetType().GetInterface(moduleType.Name) == moduleType))
            {
                if (this.IsModuleInList(moduleType))
                {
                    throw new ArgumentException(string.Format("In the list already exists a module from type {0}!", text));
                }
            }
        }

        private bool IsModuleInList(Type moduleType)
        {
            return this.m_List.Any(r => r.GetType().GetInterface(moduleType.Name) == moduleType);
        }

        private void Sort()
        {
            this.Sort(typeof(IHeaderModule), 0);
            // The footer's target index depends on the header, which the previous line has already
            // placed at 0.
            this.Sort(typeof(IFooterModule), this.IsModuleInList(typeof(IHeaderModule)) ? 1 : 0);
        }

        private void Sort(Type moduleType, int index)
        {
            if (this.IsModuleInList(moduleType))
            {
                // Takes the first matching position; the -1 default cannot occur here because
                // IsModuleInList has just confirmed a match.
                int currenIndex = this.m_List
                    .Select((v, i) => new { Index = i, Value = v })
                    .Where(r => r.Value.GetType().GetInterface(moduleType.Name) == moduleType)
                    .Select(r => r.Index)
                    .DefaultIfEmpty(-1)
                    .First();

                // Modules are only moved toward the front; e.g. adding header H to [A, F] with
                // footer F gives [A, F, H], then [H, A, F], then the footer goes from index 2 to
                // 1, giving [H, F, A].
                if (currenIndex > index)
                {
                    IPrintModule module = this.m_List[currenIndex];
                    m_List.Remove(module);
                    m_List.Insert(index, module);
                }
            }
        }
        #endregion // LocalMethod
    }
}
