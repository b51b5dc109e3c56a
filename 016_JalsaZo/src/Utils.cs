/*
 * Encodes non-negative integers into a variable-length byte form, decodes them back, and offers
 * byte-pattern helpers. PacketHeaderDefinition and PacketHeader use the int codec for both the
 * packet type ID and the data length. They rely on the decoder returning -1, with an end index of
 * -1, when the bytes are incomplete or malformed. SplitByteArrayOnFlag and the list overload of
 * ReplaceBytePattern scan their input with a sliding window the length of the pattern, shifted by
 * ShuffleDown and compared by ByteArraysEqual.
 */
using System;
using System.Collections.Generic;

namespace JalsaZo
{
    public class Utils
    {
        public Utils()
        {
        }

        #region Destructor
        ~Utils()
        {

        }

        #endregion

        #region Byte Array -> Int Methods

        /// <summary>
        /// Creates a byte array from the given integer
        /// </summary>
        /// <param name="pValue">Intger to convert</param>
        /// <returns>Bytre array representation of the integer</returns>
        public static byte[] CreateByteArrayFromInt( int pValue )
        {
            // pValue must be non-negative: for a negative value the else branch passes a negative
            // remainder to Convert.ToByte, which throws OverflowException.
            int num255          = pValue / 255;
            int num65025        = num255 / 255;

            // Values under 255 take two bytes, [0, value]. Larger ones take a 255 marker, one more
            // 255 for each whole 65025, then (value / 255) % 255 and value % 255. Example: 300
            // gives num255 1 and num65025 0, so [255, 1, 45]; 65025 gives [255, 255, 0, 0].
            int arraySize       = 2;
            if ( num255 > 0 )
            {
                arraySize += num65025 + 1;
            }   

            byte[] byteArray    = new byte[arraySize];
            int arrayIndx       = 0;
            if ( num255 > 0 )
            {
                byteArray[arrayIndx] = 255;
                arrayIndx++;

                for ( int i = 0; i < num65025; i++ )
                {
                    byteArray[arrayIndx] = 255;
                    arrayIndx++;
                }

                // Always 0 to 254, so the decoder never mistakes it for another byte of the 255
                // run.
                byteArray[arrayIndx] = Convert.ToByte( num255 % 255 );
                arrayIndx++;
            }
            else
            {
                byteArray[arrayIndx] = 0;
                arrayIndx++;
            }

            byteArray[arrayIndx] = Convert.ToByte( pValue % 255 );

            return ( byteArray );
        }

        /// <summary>
        /// Returns -1 when nothing can be decoded at index 0.
        /// </summary>
        public static int CreateIntFromByteArray( byte[] pValue )
        {
            int pEndIndex = -1;

            return ( CreateIntFromByteArray( pValue, 0, ref pEndIndex ) );
        }

        /// <summary>
        /// Create an integer from the byte array given
        /// </summary>
        /// <param name="pValue">Header array that contains our byte encoded int</param>
        /// <param name="pEndIndex"></param>
        /// <returns></returns>
        public static int CreateIntFromByteArray( byte[] pValue, int pStartIndex, ref int pEndIndex )
        {
            int returnInt   = 0;
            int arrayIndex  = pStartIndex;
            // Stays -1 on every failure path and is set to the decoded value only once all of its
            // bytes have been read, so -1 doubles as the error result; valid encodings never
            // decode to a negative number.
            int numBytesUsed = -1;

            pEndIndex = -1;

            // A first byte other than 0 or 255 matches neither branch below and also yields -1,
            // with pEndIndex left at -1.
            if ( pValue == null || pStartIndex < 0 || pStartIndex >= pValue.Length )
            {
                return ( numBytesUsed );
            }

            if ( pValue[arrayIndex] == 255 )
            {
                arrayIndex++;
                while ( arrayIndex < pValue.Length && pValue[arrayIndex] == 255 )
                {
                    // Stops before adding another 65025 could carry the final total past
                    // int.MaxValue, returning -1 instead of wrapping.
                    if ( returnInt > int.MaxValue - 65025 - ( 255 * 255 ) - 255 )
                    {
                        return ( numBytesUsed );
                    }
                    returnInt += 65025;
                    arrayIndex++;
                }

                // Both trailing bytes must follow the 255 run; a run that ends at the array end,
                // or one byte short of it, means the value has not fully arrived.
                if ( arrayIndex + 1 >= pValue.Length )
                {
                    return ( numBytesUsed );
                }

                // Decoding [255, 1, 45] at index 0: the loop adds nothing, then 1 * 255 + 45 = 300
                // and pEndIndex becomes 3.
                returnInt += Convert.ToInt32( pValue[arrayIndex] ) * 255;
                arrayIndex++;
                returnInt += Convert.ToInt32( pValue[arrayIndex] );

                arrayIndex++;
                // Index to return is the next byte we need to read in pValue.
                pEndIndex = arrayIndex;
                numBytesUsed = returnInt;
            }
            else if ( pValue[arrayIndex] == 0 )
            {
                arrayIndex++;
                if ( arrayIndex >= pValue.Length )
                {
                    return ( numBytesUsed );
                }
                returnInt += Convert.ToInt32( pValue[arrayIndex] );

                arrayIndex++;
                // Index to return is the next byte we need to read in pValue.
                pEndIndex = arrayIndex;
                numBytesUsed = returnInt;
            }

            return ( numBytesUsed );
        }

        #endregion

        #region Additional Byte Array utilities

        /// <summary>
        /// Splits the bytes into the runs between occurrences of pFlag, dropping the flags. A
        /// window of pFlag.Length bytes slides across the input, and each byte joins the current
        /// run as it leaves the window. pByteArray must be at least as long as pFlag. Example: [1,
        /// 9, 2, 9, 3] on [9] gives [1], [2], [3]; a leading flag yields an empty first run, and a
        /// trailing flag adds no empty run.
        /// </summary>
        public static List<List<byte>> SplitByteArrayOnFlag( byte[] pByteArray, byte[] pFlag )
        {
            List<List<byte>> returnSplit    = new List<List<byte>>();

            byte[] bStick                   = new byte[pFlag.Length];
            List<byte> bSplitArray          = new List<byte>();

            for ( int i = 0; i < pFlag.Length; i++ )
            {
                bStick[i] = pByteArray[i];
            }

            for ( int i = pFlag.Length; i < pByteArray.Length; i++ )
            {
                if ( ByteArraysEqual( bStick, pFlag ) )
                {
                    returnSplit.Add( bSplitArray );
                    bSplitArray = new List<byte>();

                    // Fewer than pFlag.Length bytes remain, too few to refill the window, so the
                    // remainder becomes the last run.
                    if ( i + pFlag.Length > pByteArray.Length )
                    {
                        for ( int j = i; j < pByteArray.Length; j++ )
                        {
                            bSplitArray.Add( pByteArray[j] );
                        }
                        returnSplit.Add( bSplitArray );
                        return ( returnSplit );
                    }

                    // Skips past the flag and reloads the window with the pFlag.Length bytes
                    // ending at the new i, which the loop's increment then passes.
                    i += pFlag.Length - 1;
                    for ( int j = 0; j < bStick.Length; j++ )
                    {
                        bStick[j] = pByteArray[i - bStick.Length + j + 1];
                    }
                }
                else
                {
                    bSplitArray.Add( bStick[0] );
                    ShuffleDown( bStick, pByteArray[i] );
                }
            }

            // Bytes still in the window at the end belong to the last run unless they form a flag.
            if ( !ByteArraysEqual( bStick, pFlag ) )
            {
                for ( int i = 0; i < bStick.Length; i++ )
                {
                    bSplitArray.Add( bStick[i] );
                }
            }

            if ( bSplitArray.Count > 0 )
            {
                returnSplit.Add( bSplitArray );
            }

            return ( returnSplit );
        }

        /// <summary>
        /// Shifts the window left by one, dropping its first byte and appending pNewByte.
        /// </summary>
        private static void ShuffleDown( byte[] pByteArray, byte pNewByte )
        {
            for ( int i = 0; i < pByteArray.Length; i++ )
            {
                if ( i < pByteArray.Length - 1 )
                {
                    pByteArray[i] = pByteArray[i + 1];
                }
                else
                {
                    pByteArray[i] = pNewByte;
                }
            }
        }

        /// <summary>
        /// Replaces the caller's array with a new one holding the result of the list overload.
        /// </summary>
        public static void ReplaceBytePattern( ref byte[] pByteArray, byte[] pCurrentPattern, byte[] pNewPattern )
        {
            List<byte> byteReturn = new List<byte>();
            byteReturn.AddRange( pByteArray );

            ReplaceBytePattern( byteReturn, pCurrentPattern, pNewPattern );

            pByteArray = byteReturn.ToArray();
        }

        /// <summary>
        /// Edits the list in place, replacing each non-overlapping occurrence of pCurrentPattern,
        /// from left to right, with pNewPattern. Lists shorter than the pattern are left unchanged.
        /// </summary>
        public static void ReplaceBytePattern( List<byte> pByteArray, byte[] pCurrentPattern, byte[] pNewPattern )
        {
            if ( pByteArray.Count >= pCurrentPattern.Length )
            {
                // create a "stick" that we can slide down
                byte[] bStick = new byte[pCurrentPattern.Length];
                for ( int i = 0; i < pCurrentPattern.Length; i++ )
                {
                    bStick[i] = pByteArray[i];
                }

                // Runs until i equals Count so the window over the last pattern-length bytes is
                // also tested; the window always holds the bytes just before index i.
                for ( int i = pCurrentPattern.Length; i <= pByteArray.Count; i++ )
                {
                    if ( ByteArraysEqual( bStick, pCurrentPattern ) )
                    {
                        // Removes from the highest index down so the lower indices stay valid,
                        // then inserts the new bytes in reverse order at one position so they end
                        // up in forward order.
                        for ( int j = 0; j < bStick.Length; j++ )
                        {
                            pByteArray.RemoveAt( i - 1 - j );
                        }

                        for ( int j = pNewPattern.Length - 1; j > -1; j-- )
                        {
                            pByteArray.Insert( ( i - bStick.Length ), pNewPattern[j] );
                        }

                        // Moves i to the last byte of the next window after the inserted pattern,
                        // so inserted bytes are never rescanned. Example: [1, 2, 3, 2, 3] with [2,
                        // 3] replaced by [7] becomes [1, 7, 2, 3] with i = 3, then [1, 7, 7] and
                        // the break below.
                        i -= bStick.Length;
                        i += pNewPattern.Length + bStick.Length - 1;

                        // Fewer than a pattern's length of bytes follow the insertion, so no
                        // further match is possible.
                        if ( i >= pByteArray.Count )
                        {
                            break;
                        }

                        for ( int j = 0; j < bStick.Length; j++ )
                        {
                            bStick[j] = pByteArray[i - bStick.Length + j + 1];
                        }
                    }
                    else if ( i < pByteArray.Count )
                    {
                        ShuffleDown( bStick, pByteArray[i] );
                    }
                }
            }
        }

        /// <summary>
        /// True only when the lengths match and every byte agrees; all bytes are compared even
        /// after a difference, and two empty arrays are equal.
        /// </summary>
        public static bool ByteArraysEqual( byte[] pByteArray1, byte[] pByteArray2 )
        {
            bool bEqual = false;

            if ( pByteArray1.Length == pByteArray2.Length )
            {
                bool bUnequal = false;

                for ( int i = 0; i < pByteArray1.Length; i++ )
                {
                    if ( pByteArray1[i] != pByteArray2[i] )
                    {
                        bUnequal = true;
                    }
                }

                if ( !bUnequal )
                {
                    bEqual = true;
                }
            }

            return ( bEqual );
        }

        #endregion
    }
}
