/*
 * Stores one kind of entity as a list in a single XML file under a given name. Each call reads the
 * file fresh, so nothing is cached between calls, and each change writes the whole list back. Ids
 * are compared ignoring case through the id function given by the subclass.
 */
using System;
using System.Collections.Generic;
using LiteBlog.Components.Contracts;
using LiteBlog.Components.Enums;

namespace LiteBlog.Components
{
    /// <summary>
    /// A list of entities kept in one XML file, found by id regardless of case
    /// </summary>
    public abstract class ListComp<T> : IComp<T, string>
    {
        private readonly string _name;
        /// <summary>
        /// Gives an item's key; used by every lookup and by the duplicate check.
        /// </summary>
        private readonly Func<T, string> _idOf;

        protected ListComp(string name, Func<T, string> idOf)
        {
            _name = name;
            _idOf = idOf;
        }

        protected List<T> Read()
        {
            // A missing file reads as an empty list, so the first Create makes the file.
            return XmlStore.Load<List<T>>(_name) ?? new List<T>();
        }

        protected void Write(List<T> items)
        {
            XmlStore.Save(_name, items);
        }

        private bool Matches(T item, string id)
        {
            // "News" and "news" count as the same id.
            return string.Equals(_idOf(item), id, StringComparison.OrdinalIgnoreCase);
        }

        public virtual List<T> Get()
        {
            return Read();
        }

        public T Get(string id)
        {
            return Read().Find(x => Matches(x, id));
        }

        public virtual MethodResult Create(T model)
        {
            List<T> items = Read();
            // Rejects a new item whose key matches an existing one ignoring case; the file is not
            // written.
            if (items.Exists(x => Matches(x, _idOf(model))))
                return MethodResult.DuplicateId;
            items.Add(model);
            Write(items);
            return MethodResult.CreateSucceeded;
        }

        public virtual MethodResult Update(string id, T model)
        {
            List<T> items = Read();
            int index = items.FindIndex(x => Matches(x, id));
            if (index < 0)
                return MethodResult.NotFound;
            // The whole stored item is replaced by the model, so fields it leaves unset are lost.
            items[index] = model;
            Write(items);
            return MethodResult.UpdateSucceeded;
        }

        public MethodResult Delete(string id)
        {
            List<T> items = Read();
            // Removes every match; with none, the file is left untouched.
            if (items.RemoveAll(x => Matches(x, id)) == 0)
                return MethodResult.NotFound;
            Write(items);
            return MethodResult.DeleteSucceeded;
        }
    }
}
