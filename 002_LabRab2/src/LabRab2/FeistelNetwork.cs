/*
 * Reduces a non-empty string to an integer checksum. The text gets its own length appended, is
 * repeated to exactly 128 characters, is encoded in code page 1251 and is fed through a grid of
 * byte-mixing cells. Hash first fills a constant array with G, then fills the grid row by row with
 * T, where each cell reads its left neighbour and the row above. The last column gives one output
 * byte per row, and ComputeHash sums the first 24 of them.
 */
using System;
using System.Text;

namespace LabRab2;

internal class FeistelNetwork
{
    private const byte T_PLUS = 165;
    private const byte G_PLUS = 23;
    private const byte T_SHIFT = 3;
    private const byte G_SHIFT = 3;
    private const int TARGET_LENGTH = 128;

    public int ComputeHash(string data)
    {
        if (String.IsNullOrEmpty(data))
        {
            throw InvalidArgument("Строка не может быть пустой.");
        }

        Console.WriteLine("Исходная строка: " + data);
        // Appends the length as decimal digits, so "abc" becomes "abc3".
        data += data.Length;
        // The 4-character "abc3" doubles to 8, 16, 32, 64 and then 128 characters and is cut to
        // exactly 128.
        data = MultiplyString(data);

        // On .NET Core and later, code page 1251 is only available after registering this
        // provider, and GetEncoding throws without it.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        byte[] msgBytes = Encoding.GetEncoding(1251).GetBytes(data);
        byte[] hashBytes = Hash(msgBytes);

        int res = 0;
        // Only 24 of the 128 hash bytes are added, so the result lies between 0 and 24 × 255 =
        // 6120.
        for (int i = 0; i < 24; ++i) res += hashBytes[i];

        return res;
    }
    private Exception InvalidArgument(string message)
    {
        return new ArgumentException(message);
    }

    private string MultiplyString(string s)
    {
        while (s.Length < TARGET_LENGTH)
        {
            s += s;
        }

        return s.Substring(0, TARGET_LENGTH);
    }
    private byte[] Hash(byte[] msgBytes)
    {
        int msgLength = msgBytes.Length;
        if (msgBytes == null)
        {
            throw new ArgumentNullException(nameof(msgBytes));
        }

        byte[] res = new byte[msgLength];
        // A square grid of msgLength × msgLength cells, each holding an l byte and an l+r byte,
        // which takes 32768 bytes for 128 input bytes.
        byte[,,] TArray = new byte[msgLength, msgBytes.Length, 2];
        byte[] GArray = new byte[msgLength];

        for (int i = 0; i < res.Length; i++)
        {
            G(i, GArray);
        }

        // Rows are filled in order and columns left to right, because T reads the previous column
        // of the same row and the row above.
        for (int i = 0; i < TArray.GetLength(0); i++)
        {
            for (int j = 0; j < TArray.GetLength(1); j++)
            {
                T(i, j, msgBytes, TArray, GArray);
            }
            
            // The output byte for row i is the sum byte of that row's last cell.
            res[i] = TArray[i, TArray.GetLength(1) - 1, 1];
        }
        return res;
    }

    private void G(int index, byte[] GArray)
    {
        // Each constant chains from the previous one: G[0] = rotl(24, 3) = 192, then G[i] =
        // rotl((23 + G[i-1]) mod 256, 3).
        if (index == 0) GArray[index] = CircularShiftLeft(G_PLUS + 1, G_SHIFT);
        else GArray[index] = CircularShiftLeft((byte)(G_PLUS + GArray[index - 1]), G_SHIFT);
    }


    private void T(int row, int col, byte[] msgBytes, byte[,,] TArray, byte[] GArray)
    {
        byte l, r;
        if (row == 0)
        {
            if (col == 0)
            {
                l = (byte)(GArray[row] ^ CircularShiftLeft(msgBytes[0], T_SHIFT));
                r = 0b10100100;
            }
            else
            {
                l = (byte)(TArray[row, col - 1, 1] ^ CircularShiftLeft(msgBytes[col], T_SHIFT));
                r = (byte)(T_PLUS ^ msgBytes[col - 1]);
            }
        }
        else
        {
            if (col == 0)
            {
                l = (byte)(GArray[row] ^ CircularShiftLeft(TArray[row - 1, col, 0], T_SHIFT));
                r = (byte)(T_PLUS ^ GArray[row - 1]);
            }
            else
            {
                l = (byte)(TArray[row, col - 1, 1] ^ CircularShiftLeft(TArray[row - 1, col, 0], T_SHIFT));
                r = (byte)(T_PLUS ^ TArray[row - 1, col - 1, 0]);
            }
        }
        // Slot 0 keeps l for the next row, and slot 1 stores l + r wrapped to a byte for the next
        // column and for Hash.
        TArray[row, col, 0] = l;
        TArray[row, col, 1] = (byte)(l + r);
    }


    private byte CircularShiftLeft(byte value, byte count)
    {
        // The rotation holds for counts 1 to 7; with a count of 3, 0x81 becomes 0x0C.
        return (byte)((value << count) | (value >> (8 - count)));
    }
}
