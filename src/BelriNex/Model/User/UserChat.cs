using System;
using Common.Nexus;
using Common.Objects;

namespace BelriNex.Model.User
{
    /// <summary>
    /// The user's chat state: until when the user is muted.
    /// </summary>
    public class UserChat
    {
        private readonly IModifiedBlocks _modified;
        private readonly int _block;
        private DateTime _muteEnd;

        public UserChat(IModifiedBlocks modified, int block)
        {
            _modified = modified;
            _block = block;
        }

        public DateTime MuteEnd
        {
            get { return _muteEnd; }
            set
            {
                _muteEnd = value;
                _modified.Set(_block);
            }
        }

        /// <summary>
        /// modified marks the block for saving, as a change would.
        /// </summary>
        public void Load(bool modified, ByteReader reader)
        {
            _muteEnd = reader.ReadDateTime();
            if (modified)
                _modified.Set(_block);
        }

        public void Save(ByteWriter writer)
        {
            writer.WriteDateTime(_muteEnd);
        }
    }
}
