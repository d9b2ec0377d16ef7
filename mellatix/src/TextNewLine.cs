/*
 * Splits a text into lines and records the kind of line break it meets first, then can rejoin
 * those lines with a chosen break. Setting Text runs SplitAndDetermination, which fills _lines and
 * _resutoCode. Setting Code then calls ConvertNewLine, which rebuilds _text from _lines, so Text
 * must be set before Code. Clear resets all state.
 */
using System;
using System.Collections.Generic;
using System.Text;

using mellatix;

namespace mellatix
{

    public class TextNewLine
    {
        protected string _text; // ソーステキスト
        protected string _srcCode; // 入力ソース改行コード
        /// <summary>
        /// Break name found by the last split ("LF", "CR", "CR+LF" or "NoNewLine"); the Code setter
        /// never changes it.
        /// </summary>
        protected string _resutoCode; // 入力ソース又は出力ソース
        protected List<string> _lines; // 行単位のテキスト。

        /// <summary>
        /// 配列種類
        /// </summary>
        public readonly string[] _codes = new string[] { "LF", "CR", "CR+LF" };
        /// <summary>
        /// Parallel to _codes: the index of a name in _codes selects its break string here, so both
        /// arrays must keep the same order.
        /// </summary>
        public readonly string[] _newLines = new string[] { "\n", "\r", "\r\n" };

        /// <summary>
        /// 生成
        /// </summary>
        public TextNewLine()
        {
        }

        /// <summary>
        /// ソーステキストの取得。
        /// text変数にソーステキストを設定し、分析して行単位に分割しておく。
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                // Splitting again on each assignment keeps _lines and _resutoCode in step with the
                // current text.
                SplitAndDetermination();
            }
        }
        
        /// <summary>
        /// 行分割されたソースコード配列を取得する
        /// </summary>
        public string[] SplitedLines
        {
            get
            { 
                if (_lines == null)
                {
                    throw new Exception("ソーステキストが設定されていません。");
                }
                // Returns a copy, so changing the array leaves _lines unchanged.
                return _lines.ToArray();
            }
        }

        /// <summary>
        /// ソース改行コード。
        /// set部は強制的にTextをNewLineに変更する、
        /// get部は出力ソース改行コードを返却する。
        /// </summary>
        public string Code
        {
            get
            {
                // Gives the detected break, not the value last assigned to Code.
                return _resutoCode;
            }
            set
            {
                _srcCode = value;
                // Rewrites _text from the stored lines; _lines and the detected code are left as
                // they were.
                ConvertNewLine();
            }
        }

        /// <summary>
        /// クリアする
        /// </summary>
        public void Clear()
        {
            _srcCode = null;
            _resutoCode = null;
            _text = null;
            // Until Text is set again, SplitedLines and the Code setter throw.
            _lines = null;
        }

        /// <summary>
        /// テキストを指定の改行コードにする
        /// </summary>
        protected void ConvertNewLine()
        {
            if (_lines == null) {
                throw new Exception("ソーステキストが入力されていません。");
            }
            int i = 0;
            int e = -1;
            foreach (var s in _codes) {
                // Uppercasing makes "lf" match "LF"; "NoNewLine" is not in _codes, so it ends in
                // NotSupportedException.
                if (_srcCode.ToUpper() == s) {
                    e = i;
                    break;
                }
                i ++;
            }
            if (e < 0) {
                throw new NotSupportedException();
            }
            // Lines ["a","b",""] with "CR+LF" give "a\r\nb\r\n", so a trailing break is kept.
            _text = string.Join(_newLines[e], _lines.ToArray());
        }
        
        /// <summary>
        /// ソーステキストを書き込んだら、改行コードを判別し、
        /// 改行コードを除去した行にしてリストに加える。
        /// 最終行に改行コードがなく、文字がある場合でも、行分割リストに値を加える。
        /// 改行コードがない場合は改行コードをNoNewLineにする。
        /// </summary>
        protected void SplitAndDetermination()
        {
            _lines = new List<string>();
            int i = 0;
            int e = _text.Length;
            // Cleared so that only the first break found sets the code; "a\nb\r\n" reports LF.
            _resutoCode = null;
            StringBuilder sb = new StringBuilder();
            bool newLine = false;
            while (i < e)
            {
                char ch = _text[i];
                if (ch == '\r')
                {
                    i++;
                    if (i < e)
                    {
                        if (_text[i] == '\n')
                        {
                            if (_resutoCode == null)
                            {
                                _resutoCode = _codes[2];
                            }
                            i++;
                            _lines.Add(sb.ToString());
                            sb.Clear();
                            newLine = true;
                        } else
                        {
                            // A lone CR followed by another character; i is not advanced, so that
                            // character is read on the next pass.
                            if (_resutoCode == null)
                            {
                                _resutoCode = _codes[1];
                            }
                            _lines.Add(sb.ToString());
                            sb.Clear();
                            newLine = true;
                        }
                    } else
                    {
                        // CR as the very last character.
                        if (_resutoCode == null)
                        {
                            _resutoCode = _codes[1];
                        }
                        _lines.Add(sb.ToString());
                        sb.Clear();
                        newLine = true;
                    }
                }
                else if (ch == '\n')
                {
                    i++;
                    if (_resutoCode == null)
                    {
                        _resutoCode = _codes[0];
                    }
                    _lines.Add(sb.ToString());
                    sb.Clear();
                    newLine = true;
                }
                else
                {
                    i++;
                    sb.Append(ch);
                    newLine = false;
                }
            }
            // False only for empty text, which gives no lines; "a\n" gives ["a",""] and "a" gives
            // ["a"].
            if (sb.Length > 0 | newLine)
            { 
                _lines.Add(sb.ToString());
                sb.Clear();
            }
            if (_resutoCode == null) 
            {
                _resutoCode = "NoNewLine"; 
            }
        }
    }
}
