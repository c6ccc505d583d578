/*
 * Loads a localized table of labels to texts from a tab-separated text asset and returns its
 * strings with placeholders filled. Awake records the system language and creates the dictionary,
 * so Load must run after Awake. Load either parses the asset it is given or fetches one from an
 * asset bundle path built from the language, and it unloads only an asset it fetched itself.
 * GetMessage returns the label itself when the label is unknown, and it turns "<br>" into line
 * breaks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MessageManager : MonoBehaviour
{
    public static MessageManager Instance
    {
        get;
        private set;
    }

    public static SystemLanguage Language
    {
        get;
        private set;
    }

    private const char splitMarkLine = '\n';
    private const char splitMarkLabel = '\t';

    private Dictionary<string, string> Message;

    void Awake()
    {
        Language = Application.systemLanguage;
        Instance = this;
        Message = new Dictionary<string, string>();
    }

    public void Load(TextAsset asset = null)
    {
        var data = (asset != null) ? asset : ResourceManager.Instance.LoadABAsset<TextAsset>(CreatePath(Language));
        if (data == null)
        {
            return;
        }

        Analyze(data);
        
        if(asset == null)
        {
            ResourceManager.Instance.Unload(data);
        }

        data = null;
    }

    /// <summary>
    /// Every language maps to "JP", giving "Localize/JP.txt"; the Japanese case is the only one
    /// listed, and it picks the same name as the default.
    /// </summary>
    string CreatePath(SystemLanguage language)
    {
        string fileName = "JP";

        switch (language)
        {
            case SystemLanguage.Japanese:
                {
                    fileName = "JP";
                }
                break;
        }

        return "Localize/" + fileName + ".txt";
    }

    void Analyze(TextAsset text)
    {
        if (Message == null)
        {
            Dbg.Log("MessageManager Message is Null");
            return;
        }
        // Clearing first means a second Load replaces the table instead of merging into it.
        Message.Clear();

        string allText = text.text;

        if (string.IsNullOrEmpty(allText)) return;

        // Only '\n' separates lines, so any '\r' stays part of the text field.
        var lines = allText.Split(splitMarkLine);

        foreach (var line in lines)
        {
            // The line format is the label, a tab, then the text. An empty label is skipped, a
            // label of "//" marks a comment, a line without a tab is skipped, and for a repeated
            // label the first entry wins.
            var words = line.Split(splitMarkLabel);

            if (string.IsNullOrEmpty(words[0]))
            {
                Dbg.Log("MessageManager Label is Null or Empty");
                continue;
            }

            // コメント行か
            if (words[0] == "//")
            {
                continue;
            }

            if (words.Length < 2)
            {
                continue;
            }

            if (Message.ContainsKey(words[0]))
            {
                Dbg.Log("既に登録されているラベルが使用されています。");
                continue;
            }

            Dbg.Log(string.Format("Analyze Message word[0] : {0}", words[0]));
            Dbg.Log(string.Format("Analyze Message word[1] : {0}", words[1]));

            // Only words[1] is stored, so anything after a second tab on the line is dropped.
            Message.Add(words[0], words[1]);
        }
    }

    public string GetMessage(string label)
    {
        if (!Message.ContainsKey(label))
        {
            Dbg.Log("指定されているラベルが存在しません。");
            return label;
        }

        return Message[label].Replace("<br>","\n");
    }

    public string GetMessage(string label, params string[] str)
    {
        if (!Message.ContainsKey(label))
        {
            Dbg.Log("指定されているラベルが存在しません。");
            return label;
        }

        // With no arguments, this overload returns the raw label, not the stored text.
        if (str.Count() <= 0)
        {
            Dbg.Log("数字が指定されていません。");
            return label;
        }

        string text = Message[label];

        text = AnalyzeNumMessage(text, 0, str);

        return text.Replace("<br>", "\n");
    }

    /// <summary>
    /// Replaces placeholders one at a time and recurses with the first argument removed on each
    /// pass. A literal "{n}" is used first; otherwise it looks for "{k}", where k is the pass count
    /// starting at 0. For "{0} of {1}" with ["3","5"], the first pass gives "3 of {1}" and ["5"],
    /// and the pass with n=1 finds "{1}" and gives "3 of 5". Recursion ends when no marker is
    /// found.
    /// </summary>
    string AnalyzeNumMessage(string message, int n, params string[] str)
    {
        string mark = "{n}";
        int find = message.IndexOf(mark);

        if (find == -1)
        {
            mark = "{" + n.ToString() + "}";
            find = message.IndexOf(mark);
            if (find < 0)
            {
                return message;
            }
        }

        var s0 = message.Substring(0, find);
        var s1 = message.Substring(find + mark.Length);

        string ret = s0 + str[0] + s1;

        // Cloning before nulling leaves the caller's array unchanged. Removing nulls also drops
        // any null argument the caller passed, which shifts later arguments forward.
        str = (string[])str.Clone();
        str[0] = null;

        str = str.Where(val => val != null).ToArray();

        // 再帰はやめて書き換え可能な文字列を何度も作るのをやめようと思ったけど
        // 面倒だからやめた
        return AnalyzeNumMessage(ret, n + 1, str);
    }
}
