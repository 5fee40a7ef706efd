using System;

public class Programm
{
    const int ROUNDS_COUNT = 12;

    // Конвертационная таблица
    static byte[] conversionTable = new byte[256];

    // l и r - это 2 ветви, на которые делится исходное сообщение
    public static void Encrypt(ref uint l, ref uint r, uint key)
    {
        for (int i = 0; i < ROUNDS_COUNT; i++)
        {
            r = r ^ F(l, key);
            uint t = r;
            r = l;
            l = t;
        }
    }
    /// <summary>
    /// Each round undoes one Encrypt round: XORing F(r) restores the old right half, and the swap
    /// puts both halves back in place.
    /// </summary>
    public static void Decrypt(ref uint l, ref uint r, uint key)
    {
        for (int i = 0; i < ROUNDS_COUNT; i++)
        {
            l = l ^ F(r, key);
            uint t = r;
            r = l;
            l = t;
        }
    }
    /// <summary>
    /// The addition wraps modulo 2^32 and the shift drops the low three bits. F need not be
    /// invertible, because Decrypt only recomputes it.
    /// </summary>
    static uint F(uint x, uint key)
    {
        // Подстановка + сложение с ключом + сдвиг + подстановка
        x = SBlock(x);
        x = x + key;
        x = x >> 3;
        x = SBlock(x);
        return x;
    }
    static uint SBlock(uint x)
    {
        // для каждого байта делаем замену.
        byte[] bytes = BitConverter.GetBytes(x);
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = conversionTable[bytes[i]];
        }
        x = BitConverter.ToUInt32(bytes, 0);
        return x;
    }

    public static void Main()
    {
        // The table must be filled before any Encrypt call. For example, i = 3 gives 3*4>>1 = 6.
        for (int i = 0; i < 256; i++)
        {
            conversionTable[i] = (byte)((i * (i + 1) >> 1) % 256);
        }

        uint key = 1211431230;
        uint l, r;

        Console.WriteLine("Введите первую ветвь(l):");
        // Convert.ToUInt32 throws on non-numeric or negative text.
        l = Convert.ToUInt32(Console.ReadLine());
        Console.WriteLine("Введите вторую ветвь(r):");
        r = Convert.ToUInt32(Console.ReadLine());

        Console.WriteLine("Ветви: l = " + l + " r = " + r);

        Encrypt(ref l, ref r, key);

        Console.WriteLine("l = " + l + " r = " + r);
        Decrypt(ref l, ref r, key);

        Console.WriteLine("l = " + l + " r = " + r);

        Console.ReadKey();
    }
}
