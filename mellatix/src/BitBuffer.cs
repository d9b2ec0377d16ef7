using System;
using System.Linq;

namespace mellatix
{
  /// <summary>
  /// A simple class to keep track of a buffer of bits.
  /// </summary>
public class BitBuffer
{
  //ビットバッファのブロックサイズ
  private const int BLOCK_SIZE = 128;

  //ビットバッファ
  int[] _buffer;

  //操作ビット数
  int _current;

  //バッファサイズ
  int _reserve;

  /// <summary>
  /// バッファが確保しているサイズ
  /// </summary>
  public int Reserve
  { get { return _reserve;} }

  /// <summary>
  /// 操作しているバッファのサイズ
  /// </summary>
  public int Size
  { get { return _current;} }

  /// <summary>
  /// 操作しているビット数
  /// </summary>
  public int Current
  { 
    get { return _current;}
    set { _current = value;}
  }

  /// <summary>
  /// int型(32bit)の配列
  /// </summary>
  public int[] Buffer
  { get { return _buffer;} }
  
  /// <summary>
  /// index 番目のビットを取得する
  /// </summary>
  public bool this[int index] {
    get{ return GetBit( index );}
  }
  
  /// <summary>
  /// 初期化
  /// </summary>
  public BitBuffer(int initialSize = BLOCK_SIZE ) {
    Clear( initialSize );
  }

  /// <summary>
  /// 内容の破棄
  /// </summary>
  public void Clear(int initialSize = BLOCK_SIZE ) {
    // Sizes the array in 32-bit words, rounded up: 128 bits give 4 ints, 40 give 2.
    _buffer = new int[ ( ( initialSize + 31 ) >> 5 ) ];
    _reserve = initialSize;
    _current = 0;
  }
   
  /// <summary>
  /// 末尾に2進データをつけたす
  /// </summary>
  public void AddBit(bool bit) {
    if( _current >= _reserve ) {
      int size = _buffer.Length;
      // Grows by one block of 128 bits (4 words), copying the old words over.
      _reserve += BLOCK_SIZE;
      int[] newbuf = new int[ ( ( _reserve + 31 )>>5 ) ];
      for(int i=0;i<size;i++) {
        newbuf[i] = _buffer[i];
      }
      _buffer = newbuf;
    }
    SetBit( _current, bit );
    _current++;
  }

  /// <summary>
  /// 指定位置のビットを編集する
  /// (操作ビット数を超えても指定バッファ以内であれば穴埋めにはならない)
  /// </summary>
  public void SetAt(int index, bool bit) {
    // Writes anywhere below _reserve without moving _current, so the bit stays unreadable through
    // the indexer until AddBit reaches it.
    SetBit( index, bit );
  }
  
  /// <summary>
  /// 末尾のビットをひとつ解除する
  /// </summary>
  public void BackDelete(){
    if(_current > 0){
      // Only moves the length back; the bit's value stays in the buffer and is overwritten by the
      // next AddBit.
      _current--;
    }
  }

  /// <summary>
  /// 指定位置のビットマスクを得る
  /// </summary>
  protected int GetMask(int index) {
    var m = 1;
    // Bit position within its word: index 37 gives 37 & 31 = 5, mask 0x20, in word 37 >> 5 = 1.
    var bit = index & ( 32 -1 );
    return m << bit;
  }

  /// <summary>
  /// 指定位置のビットを編集する
  /// (内部処理用)
  /// </summary>
  protected void SetBit(int index, bool bit) {
    // Writes at or past _reserve are silently ignored.
    if( index < _reserve ) {
      if( bit ) {
        _buffer[index>>5] |= GetMask(index);
      } else {
        _buffer[index>>5] &= ~GetMask(index);
      }
    }
  }
  
  /// <summary>
  /// 指定位置のビットデータを取り出す
  /// </summary>
  protected bool GetBit(int index) {
    // Reads are limited to the used length, not the reserved one.
    if(index < _current ) {
      return (( _buffer[index>>5] & GetMask(index) )!= 0);
    }
    throw new IndexOutOfRangeException();
  }
}

public class BitField
{

    private int _startBit;

    private int _bits;

    public int StartBit { get { return _startBit; } }

    public uint Mask
    {
      get
      {
        uint one = 1;
        uint mask = 0;
        // Sets bits _startBit up to _startBit+_bits-1; start 4, width 3 gives 0x70.
        foreach (var id in Enumerable.Range(0, (_startBit + _bits)))
        {
          if (id >= _startBit)
          {
            mask |= one;
          }
          one <<= 1;
        }
        return mask;
      }
    }

    public int GetValue(uint bits)
    {
      // The unsigned shift keeps the result non-negative even when bit 31 is in the mask; 0xF5
      // with start 4, width 3 gives 0x70 >>> 4 = 7.
      return (int)(bits & Mask) >>> _startBit;
    }

    public BitField(int startBit, int bits) {
      _startBit = startBit;
      _bits = bits;
    }
  };
}
