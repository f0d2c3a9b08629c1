/*
 * Config item holding an array of descriptions with lookup by numeric id and by name. Setting
 * Descriptions rebuilds both indexes through InitNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public abstract class ConfigItemBase<TDescription> : ConfigItem, IDescriptions<TDescription>
        where TDescription : Description
    {
        private readonly Dictionary<string, TDescription> _name2Description = new Dictionary<string, TDescription>();
        private TDescription[] _id2Description;
        private TDescription[] _descriptions;

        protected ConfigItemBase(LogMaker.Factory logFactory, ConfigItemId id, uint sign, IConfigSerialization serialization)
            : base(logFactory, id, sign, serialization)
        {
        }

        public TDescription[] Descriptions
        {
            get { return _descriptions; }
            set
            {
                _descriptions = value;
                InitNames();
            }
        }

        /// <summary>
        /// Throws for an id that is negative, too large or a gap; before Descriptions is set, the
        /// null id table throws NullReferenceException.
        /// </summary>
        public TDescription this[int id]
        {
            get
            {
                var result = id >= 0 && id < _id2Description.Length ? _id2Description[id] : null;
                if (result == null)
                    throw new Exception(string.Format("Unknown {0}: {1}", this, id));
                return result;
            }
        }

        /// <summary>
        /// Unlike the id indexer, an unknown name returns null.
        /// </summary>
        public TDescription this[string name]
        {
            get
            {
                TDescription description;
                _name2Description.TryGetValue(name, out description);
                return description;
            }
        }

        /// <summary>
        /// One more than the largest id, not the number of descriptions.
        /// </summary>
        public int MaxType
        {
            get { return _id2Description.Length; }
        }

        protected virtual void InitNames()
        {
            // Max throws on an empty array, a negative id fails the indexing below, and a
            // duplicate name makes Add throw ArgumentException.
            var maxType = Descriptions.Max(description => description.Id);
            // The table is sized by the largest id; for example, ids {0, 3} give a length of 4
            // with slots 1 and 2 left null.
            _id2Description = new TDescription[maxType + 1];
            _name2Description.Clear();
            foreach (var description in Descriptions)
            {
                _name2Description.Add(description.Name, description);
                _id2Description[description.Id] = description;
            }
        }
    }
}
