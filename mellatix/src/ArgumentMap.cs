/*
 * Parses command-line arguments against a comma-separated rule string. SetRule fills expectedList
 * with typed option names and numbered command words. Init then walks the arguments, storing typed
 * values in optionMap, unrecognised switches in unknownSwitches, bare words in mainArgs and the
 * chosen mode in commandNo. Getters read these back with fallbacks, and the unknown-switch readers
 * remove whatever they return. Instances can be copied, merged with +, subtracted with -, compared
 * by content and turned back into switch strings.
 */
using System;
using System.Collections.Generic;
using System.Data.HashFunction.xxHash;
using System.Linq;
using System.Linq.Expressions;

namespace mellatix
{
  /// <summary>
  /// コマンドライン引数の解析
  /// </summary>
  public class ArgumentMap
  {
    //実行モード省略時のモード番号
    private int defaultCammand;

    //parsed arguments
    private Dictionary<string, object> optionMap = new( );

    //parsed no seen arguments
    private Dictionary<string, string> unknownSwitches = new( );

    //main arguments
    private List<string> mainArgs = new( );
    public enum Type { None, String, Int, Double, Command }
    private class Item
    {
      /// <summary>
      /// Type values 0..4 fit in three bits, which GetHashCode relies on when it packs no above
      /// them.
      /// </summary>
      public Type type;
      /// <summary>
      /// Holds the mode digit for Command items and stays -1 for every other kind.
      /// </summary>
      public int no;
      public Item(Type type, int no = -1)
      {
        this.type = type;
        this.no = no;
      }
      public override bool Equals(object obj)
      {
        if (obj is not Item s)
          return false;
        return (type == s.type) && (no == s.no);
      }
      public override int GetHashCode( )
      {
        // For example, Command (4) with no 2 gives 4 | (2 << 3) = 20, and None with no -1 gives 0
        // | -8 = -8.
        return (int)type | (no << 3);
      }
    }

    //expected options list
    private Dictionary<string, Item> expectedList = new( );
    /// <summary>
    /// Set by SetRule, Init and AddOption just before they return false, and passed to
    /// ArgumentException by the parsing constructor.
    /// </summary>
    private string errorMessage = "";
    /// <summary>
    /// -1 means no command has been chosen yet; Init replaces it with defaultCammand when that is
    /// non-negative.
    /// </summary>
    private int commandNo = -1;

    /// <summary>
    /// コンストラクタ(初期化)
    /// </summary>
    /// <param name="args">コマンドライン引数群</param>
    /// <param name="rules">
    /// 引数のパターン。各パターンをコンマで区切ります。
    /// "+INAME" : 引数 "-NAME" あるいは "/NAME" を受け取る。整数値を伴う。
    /// "+DNAME" : 引数 "-NAME" あるいは "/NAME" を受け取る。実数値を伴う。
    /// "+SNAME" : 引数 "-NAME" あるいは "/NAME" を受け取る。文字列を伴う。
    /// "*nNAME" : 引数 "NAME" をモード番号 n (0..9) のコマンドとして受け取る。
    /// "NAME"  : "-NAME" あるいは "/NAME" にマッチします。
    /// </param>
    /// <param name="defaultCammand"> 実行モード省略時のモード番号。-1の場合は省略できない</param>
    public ArgumentMap(string[] args, string rules, int defaultCammand = 0)
    {
      // defaultCammand must be set before Init, which reads it at the end. SetRule must run before
      // Init, because Init classifies every argument by looking it up in expectedList.
      this.defaultCammand = defaultCammand;
      if (!SetRule(rules))
        throw new ArgumentException(errorMessage);
      if (!Init(args))
        throw new ArgumentException(errorMessage);
    }

    /// <summary>
    /// ArgumentMapコンストラクタ
    /// </summary>
    public ArgumentMap( )
    {
    }

    /// <summary>
    /// ArgumentMap複製
    /// </summary>
    public ArgumentMap(ArgumentMap s)
    {
      // The maps and the list are new containers, so editing the copy leaves the source unchanged.
      // Item objects in expectedList are shared references.
      optionMap = new Dictionary<string, object>(s.optionMap);
      unknownSwitches = new Dictionary<string, string>(s.unknownSwitches);
      mainArgs = new List<string>(s.mainArgs);
      expectedList = new Dictionary<string, Item>(s.expectedList);
      errorMessage = s.errorMessage;
      defaultCammand = s.defaultCammand;
      commandNo = s.commandNo;
    }

    /// <summary>
    /// ArgumentMap加算
    /// </summary>
    public static ArgumentMap operator +(ArgumentMap o, ArgumentMap s)
    {
      // The left operand supplies the rules, error text and command number. From the right
      // operand, only entries whose keys or words are absent are added, so the left value wins on
      // a conflict.
      var m = new ArgumentMap(o);
      foreach (var k in s.optionMap)
      {
        if (!m.optionMap.ContainsKey(k.Key))
          m.optionMap[k.Key] = k.Value;
      }
      foreach (var k in s.unknownSwitches)
      {
        if (!m.unknownSwitches.ContainsKey(k.Key))
          m.unknownSwitches[k.Key] = k.Value;
      }
      foreach (var k in s.mainArgs)
      {
        // The order is kept and duplicates are skipped: left [a, b] plus right [b, c] gives [a, b,
        // c].
        if (!m.mainArgs.Contains(k))
          m.mainArgs.Add(k);
      }
      return m;
    }

    /// <summary>
    /// ArgumentMap減算
    /// </summary>
    public static ArgumentMap operator -(ArgumentMap o, ArgumentMap s)
    {
      var m = new ArgumentMap(o);
      // Only keys are matched; a right-hand value that differs still removes the entry.
      foreach (var k in s.optionMap)
      {
        m.optionMap.Remove(k.Key);
      }
      foreach (var k in s.unknownSwitches)
      {
        m.unknownSwitches.Remove(k.Key);
      }
      foreach (var k in s.mainArgs)
      {
        // List.Remove drops only the first match per word: left [a, a, b] minus right [a] gives
        // [a, b].
        m.mainArgs.Remove(k);
      }
      return m;
    }

    /// <summary>
    /// エラーメッセージ
    /// </summary>
    public string ErrorMessage
    { get { return errorMessage; } }

    /// <summary>
    /// 再初期化
    /// </summary>
    public bool Init(string[] args)
    {
      // Nothing is cleared first, so a second call appends to mainArgs and the maps and keeps
      // commandNo; a second command word across calls is therefore rejected.
      for (var i = 0; i < args.Length; i++)
      {
        var arg = args[i];
        // Command words are stored under a '*' prefix, so they are tested before the switch check;
        // a bare word that matches a command name is never added to mainArgs.
        var c = "*" + arg;
        if (expectedList.ContainsKey(c)) //  '*' + NAME
        {
          var item = expectedList[c];
          if (item.type == Type.Command)
          {
            // Only one command word is allowed per parse.
            if (commandNo >= 0)
            {
              errorMessage = "Specify multiple command '" + arg + "'.";
              return false;
            }
            commandNo = item.no;
          }
          else
          {
            mainArgs.Add(arg);
          }
        }
        else if (arg.StartsWith("-") || arg.StartsWith("/"))
        {
          // '-' and '/' are interchangeable, and the lookup is done without the prefix, as SetRule
          // stored it.
          arg = arg.Substring(1);

          if (expectedList.ContainsKey(arg))
          {
            var item = expectedList[arg];
            if (item.type != Type.None)
            {
              // A typed option needs a following argument. For example, with args ["-n"] and rule
              // "+In", Length 1 < 0 + 2, so parsing fails.
              if (args.Length < (i + 2))
              {
                errorMessage = "Not enought options.";
                return false;
              }
              // The next argument is always taken as the value, even when it begins with '-' or
              // '/'.
              var value = args[i + 1];
              switch (item.type)
              {
                case Type.Int:
                  if (!int.TryParse(value, out var i2))
                  {
                    errorMessage = "An option '" + arg + "' expect integer string.";
                    return false;
                  }
                  optionMap[arg] = i2;
                  break;
                case Type.Double:
                  if (!double.TryParse(value, out var d))
                  {
                    errorMessage = "An option '" + arg + "' expect real number string.";
                    return false;
                  }
                  optionMap[arg] = d;
                  break;
                case Type.String:
                  optionMap[arg] = value;
                  break;
              }
              // Skips the consumed value so it is not parsed again as an argument.
              i++;
            }
            else
            {
              // A plain switch is recorded with a null value; HasSwitch and the string builders
              // treat null as "no value".
              optionMap[arg] = null;
            }
          }
          else
          {
            // Unknown switches are kept with a null value, and the argument after them is parsed
            // on its own.
            unknownSwitches[arg] = null;
          }
        }
        else
        {
          mainArgs.Add(arg);
        }
      }
      // The command check runs only after every argument has been read, so a command word may
      // appear anywhere in the list.
      if (defaultCammand < 0 && commandNo < 0)
      {
        errorMessage = "No commands are specified.";
        return false;
      }
      if (defaultCammand >= 0 && commandNo < 0)
      {
        commandNo = defaultCammand;
      }
      return true;
    }

    /// <summary>
    /// 引数追加
    /// </summary>
    /// <param name="option">引数名</param>
    /// <param name="value">値</param>
    public bool AddOption(string option, string value = null)
    {
      var op = option;
      // Accepts the name with or without a '-' or '/' prefix, like Init.
      if (op.StartsWith("/") || op.StartsWith("-"))
        op = op.Substring(1);
      if (expectedList.ContainsKey(op))
      {
        var item = expectedList[op];
        if (item.type != Type.None)
        {
          // A typed option needs a value here, just as Init needs a following argument.
          if (value == null)
          {
            errorMessage = "Not enought options.";
            return false;
          }
          switch (item.type)
          {
            case Type.Int:
              if (!int.TryParse(value, out var i))
              {
                errorMessage = "An option '" + op + "' expect integer string.";
                return false;
              }
              optionMap[op] = i;
              break;
            case Type.Double:
              if (!double.TryParse(value, out var d))
              {
                errorMessage = "An option '" + op + "' expect real number string.";
                return false;
              }
              optionMap[op] = d;
              break;
            case Type.String:
              optionMap[op] = value;
              break;
          }
        }
        else
        {
          optionMap[op] = null;
        }
      }
      else
      {
        // Unlike Init, an unknown option keeps its value, which GetUnknownOption can return later.
        unknownSwitches[op] = value;
      }
      return true;
    }

    /// <summary>
    /// メイン引数の追加
    /// </summary>
    public void AddMainArg(string arg)
    {
      mainArgs.Add(arg);
    }

    /// <summary>
    /// 引数のパターン
    /// "+INAME" : 引数 "-NAME" あるいは "/NAME" を受け取る。整数値を伴う。
    /// "+DNAME" : 引数 "-NAME" あるいは "/NAME" を受け取る。実数値を伴う。
    /// "+SNAME" : 引数 "-NAME" あるいは "/NAME" を受け取る。文字列を伴う。
    /// "*nNAME" : 引数 "NAME" をモード番号 n (0..9) のコマンドとして受け取る。
    /// "NAME"  : "-NAME" あるいは "/NAME" にマッチします。
    /// </summary>
    public bool SetRule(string rule)
    {
      // Each comma-separated part is one rule; a later rule with the same name replaces an earlier
      // one.
      foreach (var item in rule.Split(','))
      {
        // The type letter is case-insensitive. A part such as "+X", with no name after the letter,
        // falls through to the plain-switch branch and is stored under "+X".
        if (item.StartsWith("+") && (item.Length > 2))
        {
          var key = item[1];
          var value = item.Substring(2);
          switch (key)
          {
            case 'I':
            case 'i':
              expectedList[value] = new Item(Type.Int);
              break;
            case 'D':
            case 'd':
              expectedList[value] = new Item(Type.Double);
              break;
            case 'S':
            case 's':
              expectedList[value] = new Item(Type.String);
              break;
            default:
              errorMessage = "Invalid rule format.";
              return false;
          }
        }
        else if (item.StartsWith("*") && (item.Length > 2))
        {
          var value = item.Substring(2);
          // The mode is the character code minus '0'; for example, "*3run" stores key "*run" with
          // mode 3.
          var index = item[1] - '0';
          expectedList["*" + value] = new Item(Type.Command, index);
        }
        else
        {
          // Any other part, including the empty string from a doubled comma, becomes a switch that
          // takes no value.
          expectedList[item] = new Item(Type.None);
        }
      }
      return true;
    }

    /// <summary>
    /// -/ の付かないフラグの取得(順番が引数のもの)
    /// </summary>
    public List<string> MainArgs
    {
      // Returns the live list, so changes made by callers affect this instance.
      get { return mainArgs; }
    }

    /// <summary>
    /// 現在実行するモード
    /// </summary>
    public int CommandNo
    {
      get { return commandNo; }
      set { commandNo = value; }
    }

    /// <summary>
    /// オプションキーの順番を返します
    /// </summary>
    public Dictionary<string, object>.KeyCollection OptionKeys
    {
      get { return optionMap.Keys; }
    }

    /// <summary>
    ///オプションの順番キーと値の順番を返します 
    /// </summary>
    public Dictionary<string, object>.Enumerator OptionEnumerator
    {
      get { return optionMap.GetEnumerator( ); }
    }

    /// <summary>
    /// 未知の引数キーのリストを返します
    /// </summary>
    public List<string> UnknownSwitcheKeys
    {
      // Returns a copy, unlike UnknownSwitches, which exposes the live dictionary.
      get { return new List<string>(unknownSwitches.Keys); }
    }

    /// <summary>
    /// 未知の引数の辞書を返します
    /// </summary>
    public Dictionary<string, string> UnknownSwitches
    {
      get { return unknownSwitches; }
    }

    /// <summary>
    /// スイッチ(引数)を文字列にして返します(オリジナルデータ)
    /// </summary>
    public string GetSwitchesString(string separator, bool isSlashOption = true)
    {
      // For example, optionMap {v: null, n: 3} with separator " " gives "/v /n 3", in the
      // dictionary's enumeration order.
      var separator_char = isSlashOption ? '/' : '-';
      var sb = new System.Text.StringBuilder( );
      var sw = 0;
      foreach (var item in optionMap)
      {
        if (sw > 0)
        {
          sb.Append(separator);
        }
        if (item.Value == null)
        {
          sb.Append(separator_char + item.Key);
        }
        else
        {
          sb.Append(separator_char + item.Key + " " + item.Value.ToString( ));
        }
        sw++;
      }

      return sb.ToString( );
    }

    /// <summary>
    /// 未知の引数(辞書オリジナルデータ)
    /// </summary>
    public string GetUnknownSwitchesString(string separator, bool isSlashOption = true)
    {
      var separator_char = isSlashOption ? '/' : '-';
      var sb = new System.Text.StringBuilder( );
      var sw = 0;
      foreach (var item in unknownSwitches)
      {
        if (sw > 0)
        {
          sb.Append(separator);
        }
        if (item.Value == null)
        {
          sb.Append(separator_char + item.Key);
        }
        else
        {
          sb.Append(separator_char + item.Key + " " + item.Value);
        }
        sw++;
      }

      return sb.ToString( );
    }

    /// <summary>
    /// 未知のスラッシュ引数
    /// </summary>
    public string UnknownSwitchesStringSlash
    {
      get
      {
        // Uses " " as the separator and '/' as the prefix.
        return GetUnknownSwitchesString(" ");
      }
    }

    /// <summary>
    /// 未知のハイフン引数
    /// </summary>
    public string UnknownSwitchesStringHyphen
    {
      get
      {
        return GetUnknownSwitchesString(" ", false);
      }
    }

    /// <summary>
    /// 使われた引数(辞書キー)がオプションであるか
    /// </summary>
    public bool HasSwitch(string key)
    {
      // True only for entries with a null value; an option stored with a value returns false here,
      // but true from HasSwitchOrOption.
      return optionMap.ContainsKey(key) && optionMap[key] == null;
    }

    /// <summary>
    /// 使われなかった引数(辞書キー)がオプションであるか
    /// </summary>
    public bool HasUnknownSwitch(string key)
    {
      // The matched entry is removed, so a second call with the same key returns false.
      if (unknownSwitches.ContainsKey(key))
      {
        unknownSwitches.Remove(key);
        return true;
      }
      return false;
    }

    /// <summary>
    /// 使われなかった引数(辞書キー)の値を得る
    /// </summary>
    public string GetUnknownOption(string key)
    {
      // Removes the entry, and the results tell three cases apart: null means absent, "" means
      // present without a value, and otherwise the stored value is returned.
      if (unknownSwitches.ContainsKey(key))
      {
        var s = unknownSwitches[key];
        unknownSwitches.Remove(key);
        if (s != null)
        {
          return s;
        }
        return "";
      }
      return null;
    }

    /// <summary>
    /// 使われた引数(辞書キー)の存在確認
    /// </summary>
    public bool HasSwitchOrOption(string key)
    {
      return optionMap.ContainsKey(key);
    }

    /// <summary>
    /// 使われた引数(辞書キー)の値をstringで得る
    /// </summary>
    public string GetOptionString(string key, string defaultValue = null)
    {
      if (optionMap.ContainsKey(key))
      {
        var value = optionMap[key];
        if (value is string)
        {
          return (string)value;
        }
        // A key that is present but holds no string, such as a plain switch or an int option,
        // gives null rather than defaultValue.
        return null;
      }
      return defaultValue;
    }

    /// <summary>
    /// 使われた引数(辞書キー)の値をintで得る
    /// </summary>
    public int GetOptionInt(string key, int defaultValue)
    {
      if (optionMap.ContainsKey(key))
      {
        var value = optionMap[key];
        if (value is int)
        {
          return (int)value;
        }
        // A key that is present but holds no int gives 0 rather than defaultValue.
        return 0;
      }
      return defaultValue;
    }

    /// <summary>
    /// 使われた引数(辞書キー)の値をdoubleで得る
    /// </summary>
    public double GetOptionDouble(string key, double defaultValue)
    {
      if (optionMap.ContainsKey(key))
      {
        var value = optionMap[key];
        if (value is double)
        {
          return (double)value;
        }
        // A key that is present but holds no double gives 0.0 rather than defaultValue.
        return 0.0;
      }
      return defaultValue;
    }

    public override int GetHashCode( )
    {
      // Equal instances have equal maps, lists and command numbers, so they produce the same
      // ToString text and hash alike, even though expectedList is left out of the text.
      return ToString( ).GetHashCode( );
    }

    public override bool Equals(object obj)
    {
      if (obj is not ArgumentMap s)
        return false;
      // SequenceEqual compares the pairs in enumeration order, and the KeyValuePair equality uses
      // Item.Equals, so two maps built from the same rules match.
      if (!expectedList.SequenceEqual(s.expectedList))
        return false;
      if (!optionMap.SequenceEqual(s.optionMap))
        return false;
      if (!unknownSwitches.SequenceEqual(s.unknownSwitches))
        return false;
      if (!mainArgs.SequenceEqual(s.mainArgs))
        return false;
      return (commandNo == s.commandNo);
    }

    /// <summary>
    /// 文字列に変換
    /// </summary>
    public override string ToString( )
    {
      // Options, unknown switches and main arguments share one counter, so commas continue across
      // the three groups; every switch is shown with a '/' prefix.
      var sb = new System.Text.StringBuilder("Options:[ ");
      var sw = 0;
      foreach (var item in optionMap)
      {
        if (sw > 0)
        {
          sb.Append(", ");
        }
        if (item.Value == null)
        {
          sb.Append("'/" + item.Key + "'");
        }
        else
        {
          sb.Append("'/" + item.Key + " " + item.Value.ToString( ) + "'");
        }
        sw++;
      }
      foreach (var item in unknownSwitches)
      {
        if (sw > 0)
        {
          sb.Append(", ");
        }
        if (item.Value == null)
        {
          sb.Append("'/" + item.Key + "'");
        }
        else
        {
          sb.Append("'/" + item.Key + " " + item.Value + "'");
        }
        sw++;
      }
      foreach (var item in mainArgs)
      {
        if (sw > 0)
        {
          sb.Append(", ");
        }
        sb.Append("'" + item + "'");
        sw++;
      }
      // The command number is appended after all entries, followed by the closing bracket.
      sb.Append(OldC.sprintf(", Command : %d", commandNo));
      sb.Append(" ]");
      return sb.ToString( );
    }
  };
}
