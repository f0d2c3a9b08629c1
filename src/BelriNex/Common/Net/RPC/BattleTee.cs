/*
 * Duplicates each IBattle call onto two implementations in order, first pipe then second, passing
 * the same arguments to both.
 */
using Common.Nexus;

namespace BelriNex.Common.Net.RPC
{
    public sealed class BattleTee: IBattle
    {
        private IBattle _pipe1;
        private IBattle _pipe2;

        public BattleTee(IBattle pipe1, IBattle pipe2)
        {
            _pipe1 = pipe1;
            _pipe2 = pipe2;
        }

        public static BattleTee Instantiate(IBattle pipe1, IBattle pipe2)
        {
            return new BattleTee(pipe1, pipe2);
        }
        
        public void Start()
        {
            // If the first pipe throws, the exception propagates and the second is not called for
            // that event.
            _pipe1.Start();
            _pipe2.Start();
        }
        
        public void Actions(ByteView data)
        {
            _pipe1.Actions(data);
            // The second pipe receives the same ByteView value the first one got.
            _pipe2.Actions(data);
        }
        
        public void Finish(int requestId, BattleResult data)
        {
            _pipe1.Finish(requestId, data);
            _pipe2.Finish(requestId, data);
        }
        
    } // class BattleTee
    
} // namespace BelriNex.Common.Net.RPC
