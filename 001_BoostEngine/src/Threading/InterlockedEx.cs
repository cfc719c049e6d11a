/*
 * Compare-and-swap loops for integer updates that Interlocked does not offer directly. Each loop
 * rereads the value and retries until no other thread changed it in between.
 */
using System.Threading ;

namespace Boost.Engine.Threading
{
    internal static class InterlockedEx
    {
        public static int Add( ref int location , int value )
        {
            int oldValue ;
            int newValue ;

            do
            {
                oldValue = location ;
                newValue = oldValue + value ;
            }
            while ( Interlocked.CompareExchange( ref location , newValue , oldValue ) != oldValue ) ;

            // Returns the new value: adding -1 to 2 returns 1.
            return newValue ;
        }

        public static bool TryDecrement( ref int location )
        {
            int oldValue ;
            int newValue ;

            do
            {
                oldValue = location ;

                // Only a positive value is decremented, so 1 becomes 0 and returns true, while 0
                // or below is left unchanged and returns false.
                if ( oldValue > 0 )
                {
                    newValue = oldValue - 1 ;
                }
                else
                {
                    return false ;
                }
            }
            while ( Interlocked.CompareExchange( ref location , newValue , oldValue ) != oldValue ) ;

            return true ;
        }
    }
}
