/*
 * Serializes and parses primitive values, strings and byte blocks into a byte array through one
 * cursor, _current. Each Put method turns a value into bytes, reverses them when ByteOrder is Big,
 * calls ExpandBuffer so the array can grow, copies them in and advances the cursor; each Get
 * method reads the same layout back and advances the cursor by the bytes consumed. Passing an
 * offset instead reads or writes at that absolute position and leaves the cursor where it is. Each
 * buffer is fixed at construction as either a growable array it owns or a caller's array it wraps
 * and never resizes, and that choice changes what Size and RemainingSize report.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace mellatix
{
    public class ByteBuffer
    {
        /// <summary>
        /// Little keeps the bytes in BitConverter's host order and Big reverses them. Little is the
        /// zero value of the enum and the constructors never set _endian, so every new buffer
        /// starts as Little.
        /// </summary>
        public enum Endian
        {
            Little,
            Big,
        }

        /// <summary>
        /// Default capacity of a new growable buffer, and also the extra room added on every
        /// growth, so that a run of small writes does not reallocate each time.
        /// </summary>
        const int BLOCK_SIZE = 8192;

        /// <summary>
        /// ExpandBuffer can replace this array with a larger one, so a reference taken from Buffer
        /// before a write may no longer be the live array after it.
        /// </summary>
        byte[] _buffer;

        /// <summary>
        /// Position used by every read or write called without an offset. In growable mode it also
        /// sets how many bytes Size and ToArray count as written.
        /// </summary>
        int _current;
        int _reserve;

        /// <summary>
        /// Set only by the wrapping constructor. When true, ExpandBuffer never grows the array,
        /// Size reports the whole array and RemainingSize has a meaning.
        /// </summary>
        bool _setbuf;

        Endian _endian;

        public int Reserve
        {
            get => _reserve;
        }
        
        /// <summary>
        /// A growable buffer reports the bytes up to the cursor, so Size is 4 after one PutInt on a
        /// new buffer. A wrapped 100-byte array reports 100 wherever the cursor is.
        /// </summary>
        public int Size
        {
            get => _setbuf ? _reserve : _current;
        }

        public int Current
        {
            get => _current;
            set => _current = value;
        }

        public byte[] Buffer
        {
            get => _buffer;
        }

        public Endian ByteOrder
        {
            get => _endian;
            set => _endian = value;
        }

        /// <summary>
        /// Bytes left from the cursor to the end of a wrapped array: 70 for a 100-byte array with
        /// the cursor at 30. A growable buffer returns -1, which GetByteArray rejects.
        /// </summary>
        public int RemainingSize
        {
            get => _setbuf ? _buffer.Length - _current : -1;
        }

        /// <summary>
        /// Creates an empty growable buffer with the cursor at zero; writes past initialSize bytes
        /// grow the array.
        /// </summary>
        public ByteBuffer(int initialSize = BLOCK_SIZE)
        {
            this._buffer = new byte[initialSize];
            this._reserve = initialSize;
            this._current = 0;
            this._setbuf = false;
        }

        /// <summary>
        /// Stores the caller's array itself, so writes change that array and reads see any later
        /// changes made to it. startIndex becomes the first cursor position, so parsing can begin
        /// after a header.
        /// </summary>
        public ByteBuffer(byte[] buffer, int startIndex = 0)
        {
            this._buffer = buffer;
            this._reserve = buffer.Length;
            this._current = startIndex;

            this._setbuf = true;
        }

        Stack<int> _currentStack = new Stack<int>();
        /// <summary>
        /// Saves the cursor and jumps to newCurrent, for instance to fill in a length field written
        /// earlier, and PopCurrent later returns to the saved position. Saved positions nest last
        /// in first out, and calling PopCurrent with nothing saved throws from Stack.Pop.
        /// </summary>
        public void PushCurrent(int newCurrent)
        {
            _currentStack.Push(_current);
            _current = newCurrent;
        }

        public void PopCurrent()
        {
            _current = _currentStack.Pop();
        }

        /// <summary>
        /// Writes at the cursor and advances it, or writes at offset without moving it.
        /// ExpandBuffer measures the needed room from the cursor and not from offset, so an offset
        /// write only fits where the array already reaches.
        /// </summary>
        public void PutByte(byte v, int? offset = null)
        {
            ExpandBuffer(1);

            int pos = _current;
            if(offset != null)
            {
                pos = offset.Value;
            }

            _buffer[pos] = v;

            if(offset == null)
            {
                _current += 1;
            }
        }

        public void PutSByte(sbyte v, int? offset = null)
        {
            ExpandBuffer(1);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            _buffer[pos] = (byte)v;

            if (offset == null)
            {
                _current += 1;
            }
        }
        
        /// <summary>
        /// Each fixed-size Put down to PutDouble follows the same steps. On a little-endian host,
        /// PutShort(0x0102) stores 02 01 in Little order and 01 02 in Big.
        /// </summary>
        public void PutShort(short v, int? offset = null)
        {
            byte[] temp = BitConverter.GetBytes(v);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            // Growth has to come before the copy because BlockCopy into a shorter array throws. A
            // wrapped buffer never grows, so a write past its end throws instead.
            ExpandBuffer(temp.Length);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(temp, 0, _buffer, pos, temp.Length);

            if (offset == null)
            {
                _current += temp.Length;
            }
        }

        public void PutUShort(ushort v, int? offset = null)
        {
            byte[] temp = BitConverter.GetBytes(v);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            ExpandBuffer(temp.Length);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(temp, 0, _buffer, pos, temp.Length);

            if (offset == null)
            {
                _current += temp.Length;
            }
        }

        public void PutInt(int v, int? offset = null)
        {
            byte[] temp = BitConverter.GetBytes(v);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            ExpandBuffer(temp.Length);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(temp, 0, _buffer, pos, temp.Length);

            if (offset == null)
            {
                _current += temp.Length;
            }
        }

        public void PutUInt(uint v, int? offset = null)
        {
            byte[] temp = BitConverter.GetBytes(v);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            ExpandBuffer(temp.Length);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(temp, 0, _buffer, pos, temp.Length);

            if (offset == null)
            {
                _current += temp.Length;
            }
        }

        public void PutLong(long v, int? offset = null)
        {
            byte[] temp = BitConverter.GetBytes(v);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            ExpandBuffer(temp.Length);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(temp, 0, _buffer, pos, temp.Length);

            if (offset == null)
            {
                _current += temp.Length;
            }
        }

        public void PutULong(ulong v, int? offset = null)
        {
            byte[] temp = BitConverter.GetBytes(v);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            ExpandBuffer(temp.Length);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(temp, 0, _buffer, pos, temp.Length);

            if (offset == null)
            {
                _current += temp.Length;
            }
        }

        public void PutFloat(float v, int? offset = null)
        {
            byte[] temp = BitConverter.GetBytes(v);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            ExpandBuffer(temp.Length);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(temp, 0, _buffer, pos, temp.Length);

            if (offset == null)
            {
                _current += temp.Length;
            }
        }

        public void PutDouble(double v, int? offset = null)
        {
            byte[] temp = BitConverter.GetBytes(v);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            ExpandBuffer(temp.Length);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(temp, 0, _buffer, pos, temp.Length);

            if (offset == null)
            {
                _current += temp.Length;
            }
        }

        /// <summary>
        /// Stored as one byte, 1 or 0; GetBool treats any nonzero byte as true.
        /// </summary>
        public void PutBool(bool v, int? offset = null)
        {
            PutByte(v ? (byte)1 : (byte)0, offset);
        }

        /// <summary>
        /// Writes a 4-byte length prefix in ByteOrder and then the encoded bytes, using UTF-8 when
        /// no encoding is given. The prefix counts bytes, not characters: "héllo" is 6 UTF-8 bytes,
        /// so 10 bytes are written, and GetString must be given the same encoding.
        /// </summary>
        public void PutString(string v, Encoding encoding = null, int? offset = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            byte[] stringBytes = encoding.GetBytes(v);
            byte[] tempBytes = BitConverter.GetBytes(stringBytes.Length);
            int totalLength = tempBytes.Length + stringBytes.Length; //length값과 byte값 합침
            if (_endian == Endian.Big)
                Array.Reverse(tempBytes);

            ExpandBuffer(totalLength);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(tempBytes, 0, _buffer, pos, tempBytes.Length);
            System.Buffer.BlockCopy(stringBytes, 0, _buffer, pos + tempBytes.Length, stringBytes.Length);

            if (offset == null)
            {
                _current += totalLength;
            }
        }
        /// <summary>
        /// Copies the first size bytes of v with no length prefix, so the reader has to know the
        /// length; a negative size means all of v.
        /// </summary>
        public void PutByteArray(byte[] v, int size = -1, int? offset = null)
        {
            if (size < 0)
                size = v.Length;

            ExpandBuffer(size);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            System.Buffer.BlockCopy(v, 0, _buffer, pos, size);

            if (offset == null)
            {
                _current += size;
            }
        }

        /// <summary>
        /// Appends the other buffer's ToArray output, which is its written bytes if it grows and
        /// its whole array if it wraps one.
        /// </summary>
        public void PutByteBuffer(ByteBuffer v, int? offset = null)
        {
            byte[] data = v.ToArray();
            PutByteArray(data, data.Length, offset);
        }

        /// <summary>
        /// Same as PutByteArray but with a 4-byte length prefix in ByteOrder, the layout GetBytes
        /// reads; a 3-byte array takes 7 bytes.
        /// </summary>
        public void PutBytes(byte[] v, int? offset = null)
        {
            int arraySize = v.Length;
            int totalLength = sizeof(int) + arraySize; //length값과 byte값 합침
            ExpandBuffer(totalLength);

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }
            
            byte[] temp = BitConverter.GetBytes(arraySize);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            System.Buffer.BlockCopy(temp, 0, _buffer, pos, sizeof(int));
            System.Buffer.BlockCopy(v, 0, _buffer, pos + sizeof(int), arraySize);

            if (offset == null)
            {
                _current += totalLength;
            }
        }

        /// <summary>
        /// Reading at or past the end of the array throws from the index access.
        /// </summary>
        public byte GetByte(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            byte ret = _buffer[pos];

            if (offset == null)
            {
                _current += 1;
            }

            return ret;
        }

        public sbyte GetSByte(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            sbyte ret = (sbyte)_buffer[pos];

            if (offset == null)
            {
                _current += 1;
            }

            return ret;
        }

        /// <summary>
        /// Each fixed-size Get copies its bytes into a temporary array so they can be reversed for
        /// Big order without changing the buffer, then decodes them with BitConverter. It mirrors
        /// the matching Put, so both sides need the same ByteOrder.
        /// </summary>
        public short GetShort(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int length = sizeof(short);
            byte[] temp = new byte[length];
            System.Buffer.BlockCopy(_buffer, pos, temp, 0, length);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            short ret = BitConverter.ToInt16(temp, 0);

            if (offset == null)
            {
                _current += length;
            }

            return ret;
        }

        public ushort GetUShort(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int length = sizeof(ushort);
            byte[] temp = new byte[length];
            System.Buffer.BlockCopy(_buffer, pos, temp, 0, length);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            ushort ret = BitConverter.ToUInt16(temp, 0);

            if (offset == null)
            {
                _current += length;
            }

            return ret;
        }

        public int GetInt(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int length = sizeof(int);
            byte[] temp = new byte[length];
            System.Buffer.BlockCopy(_buffer, pos, temp, 0, length);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            int ret = BitConverter.ToInt32(temp, 0);

            if (offset == null)
            {
                _current += length;
            }

            return ret;
        }

        public uint GetUInt(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int length = sizeof(uint);
            byte[] temp = new byte[length];
            System.Buffer.BlockCopy(_buffer, pos, temp, 0, length);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            uint ret = BitConverter.ToUInt32(temp, 0);

            if (offset == null)
            {
                _current += length;
            }

            return ret;
        }

        public long GetLong(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int length = sizeof(long);
            byte[] temp = new byte[length];
            System.Buffer.BlockCopy(_buffer, pos, temp, 0, length);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            long ret = BitConverter.ToInt64(temp, 0);

            if (offset == null)
            {
                _current += length;
            }

            return ret;
        }

        public ulong GetULong(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int length = sizeof(ulong);
            byte[] temp = new byte[length];
            System.Buffer.BlockCopy(_buffer, pos, temp, 0, length);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            ulong ret = BitConverter.ToUInt64(temp, 0);

            if (offset == null)
            {
                _current += length;
            }

            return ret;
        }

        public float GetFloat(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int length = sizeof(float);
            byte[] temp = new byte[length];
            Array.Copy(_buffer, pos, temp, 0, length);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            float ret = BitConverter.ToSingle(temp, 0);

            if (offset == null)
            {
                _current += length;
            }
            return ret;
        }

        public double GetDouble(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int length = sizeof(double);
            byte[] temp = new byte[length];
            Array.Copy(_buffer, pos, temp, 0, length);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            double ret = BitConverter.ToDouble(temp, 0);

            if (offset == null)
            {
                _current += length;
            }

            return ret;
        }

        public bool GetBool(int? offset = null)
        {
            return GetByte(offset) != 0;
        }

        /// <summary>
        /// Reads the length prefix written by PutString, decodes that many bytes after it, and
        /// moves the cursor past both. A prefix of 0 gives an empty string and moves the cursor 4
        /// bytes.
        /// </summary>
        public string GetString(Encoding encoding = null, int? offset = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int lengthSize = sizeof(int);
            byte[] temp = new byte[lengthSize];
            System.Buffer.BlockCopy(_buffer, pos, temp, 0, lengthSize);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            int stringLength = BitConverter.ToInt32(temp, 0);

            string ret = encoding.GetString(_buffer, pos + lengthSize, stringLength);

            if (offset == null)
            {
                _current += lengthSize + stringLength;
            }

            return ret;
        }

        /// <summary>
        /// Copies size bytes without a length prefix. A negative size means everything from the
        /// cursor to the end, which only wrapped buffers allow; growable ones throw
        /// ArgumentException. RemainingSize is measured from the cursor even when offset is given.
        /// </summary>
        public byte[] GetByteArray(int size, int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            //remaining buffer size
            if (size < 0)
            {
                size = RemainingSize;
                if (size < 0)
                    throw new ArgumentException();
            }

            byte[] ret = new byte[size];
            Array.Copy(_buffer, pos, ret, 0, size);

            if (offset == null)
            {
                _current += size;
            }

            return ret;
        }

        /// <summary>
        /// Wraps a copy of the bytes in a new buffer that keeps this byte order and starts at
        /// cursor zero, so a nested message can be parsed on its own.
        /// </summary>
        public ByteBuffer GetByteBuffer(int size, int? offset = null)
        {
            return new ByteBuffer(GetByteArray(size, offset)) { ByteOrder = _endian };
        }

        public byte[] GetBytes(int? offset = null)
        {
            int pos = _current;
            if (offset != null)
            {
                pos = offset.Value;
            }

            int lengthSize = sizeof(int);
            byte[] temp = new byte[lengthSize];
            System.Buffer.BlockCopy(_buffer, pos, temp, 0, lengthSize);
            if (_endian == Endian.Big)
                Array.Reverse(temp);

            int totalLength = BitConverter.ToInt32(temp, 0);
            byte[] arrayBytes = new byte[totalLength];
            System.Buffer.BlockCopy(_buffer, pos + sizeof(int), arrayBytes, 0, totalLength);

            if (offset == null)
            {
                _current += lengthSize + totalLength;
            }

            return arrayBytes;
        }

        /// <summary>
        /// Returns a copy of the first Size bytes, so later writes do not change it; in growable
        /// mode the unused capacity is left out.
        /// </summary>
        public byte[] ToArray()
        {
            byte[] dest = new byte[Size];
            System.Buffer.BlockCopy(_buffer, 0, dest, 0, Size);

            return dest;
        }

        /// <summary>
        /// Grows only a growable buffer, and only when writing addSize bytes at the cursor would go
        /// past _reserve. With _reserve 8192, _current 8190 and addSize 4, the 8194 bytes needed
        /// exceed 8192, so a 16388-byte array replaces the old one.
        /// </summary>
        protected void ExpandBuffer(int addSize)
        {
            //do not expand buffer if the buffer is setbuf
            if (_setbuf)
                return;

            if (_current + addSize > _reserve)
            {
                int newsize = _reserve + addSize + BLOCK_SIZE;
                byte[] newData = new byte[newsize];
                // Only the first _current bytes move to the new array; bytes written beyond the
                // cursor through an offset are not carried over.
                System.Buffer.BlockCopy(_buffer, 0, newData, 0, _current);

                _reserve = newsize;
                _buffer = newData;
            }
        }
    }
}
