/*
 * Calls single steps of the language-model builder in-process on small inputs, with no separate
 * tool process. The steps are homophone and prefix marking, number reading, user-word n-gram
 * cloning, lexicon readings and text normalization. Write puts each input into a new temporary
 * file and returns its path, and these files are left in place. The normalizer test first points
 * static paths at the data files and MeCab binaries under the built tool's directory, so it
 * depends on that build output.
 */
using Jp.Co.Telleza.LMBuilder.Be;
using Jp.Co.Telleza.LMBuilder.Fe;
using Jp.Co.Telleza.LMBuilder.Fe.TextNormalizer;
using Xunit;

namespace LMBuilder.Tests;

public class RuleTests
{
    private static string Write(string text)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void AddLexDisambigMarksHomophonesAndPrefixes()
    {
        // x and y share the phones "k a", so they get #1 and #2. z's "k a t" is neither shared nor
        // a prefix, so it gets no mark. v's "t" is unique but is a prefix of w's "t o", so it
        // still gets #1. The expected count 2 equals the highest marker handed out.
        var (lines, num) = AddLexDisambig.Execute(Write("x 1.0 k a\ny 1.0 k a\nz 1.0 k a t\nv 1.0 t\nw 1.0 t o\n"));

        Assert.Equal(new[] { "x 1.0 k a #1", "y 1.0 k a #2", "z 1.0 k a t", "v 1.0 t #1", "w 1.0 t o" }, lines);
        Assert.Equal(2, num);
    }

    [Fact]
    public void Num2JaReadsPlaceValues()
    {
        // The cases cover these rules: leading zeros are dropped ("007" gives 七), and a leading
        // one is left out before 十, 百 and 千 but kept before 万 and 億. A four-digit group that is
        // all zeros is skipped, so 120000005 splits into 1, 2000 and 5 and reads as 一億 plus 二千万
        // plus 五.
        var cases = new Dictionary<string, string>
        {
            ["0"] = "零", ["007"] = "七", ["10"] = "十", ["12"] = "十二", ["105"] = "百五", ["1000"] = "千",
            ["2024"] = "二千二十四", ["10000"] = "一万", ["100000000"] = "一億", ["120000005"] = "一億二千万五",
        };
        foreach (var (digits, kanji) in cases)
        {
            Assert.Equal(kanji, Numbers.Num2Ja(digits));
        }
    }

    [Fact]
    public void AddNewWordsClonesClassNgramsPerUserWord()
    {
        const string key = "<固有名詞>+<固有名詞>+名詞-固有名詞-一般_<固有名詞>";
        // A minimal ARPA model with one class unigram, whose backoff is -0.3, and two bigrams, one
        // starting and one ending with the class key.
        var arpa = Write($"\n\\data\\\nngram 1=3\nngram 2=2\n\n\\1-grams:\n-1\t<s>\t-0.5\n-1\t</s>\n-2\t{key}\t-0.3\n\n" +
                         $"\\2-grams:\n-0.5\t<s> {key}\n-0.4\t{key} </s>\n\n\\end\\\n");
        // Each line gives the class key, a weight, a surface and a reading. The weights 10 and 1
        // are chosen so that one user word shifts log probabilities by 1 and the other by 0.
        var words = Write($"{key} 10 東京 とうきょう\n{key} 1 大阪 おおさか\n");
        var lexicon = Write("の+ノ+助詞-連体化_の n o\n");
        var outArpa = Path.GetTempFileName() + ".arpa";
        var outLexicon = Path.GetTempFileName() + ".lex";

        new AddNewWords().Execute(arpa, lexicon, words, outArpa, outLexicon);

        var lm = File.ReadAllLines(outArpa);
        const string tokyo = "東京+とうきょう+名詞-固有名詞-一般_東京", osaka = "大阪+おおさか+名詞-固有名詞-一般_大阪";
        // Unigrams go from 3 to 5, one clone per user word. Bigrams go from 2 to 6, because each
        // of the two class bigrams is cloned once per user word.
        Assert.Contains("ngram 1=5", lm);
        Assert.Contains("ngram 2=6", lm);
        // Weight 10 adds log10(10) = 1 to unigrams and to n-grams ending in the word, not to others.
        Assert.Contains($"-1\t{tokyo}\t-0.3", lm);
        // Weight 1 adds log10(1) = 0, so 大阪 keeps the class's -2.
        Assert.Contains($"-2\t{osaka}\t-0.3", lm);
        // <s> tokyo ends in the user word, so its log probability becomes -0.5 + 1 = 0.5. The
        // bigram in the next check starts with the word and stays at -0.4.
        Assert.Contains($"0.5\t<s> {tokyo}", lm);
        Assert.Contains($"-0.4\t{tokyo} </s>", lm);
        // The class entry itself stays in the model next to its clones.
        Assert.Contains($"-2\t{key}\t-0.3", lm);
        // The existing lexicon lines are kept, and each user word is appended after two spaces
        // with phones made from its reading.
        Assert.Equal(new[] { "の+ノ+助詞-連体化_の n o", $"{tokyo}  t o u ky o u", $"{osaka}  o o s a k a" },
            File.ReadAllLines(outLexicon));
    }

    [Fact]
    public void Vocab2IpaAddsUserDictionaryReadings()
    {
        var output = Path.GetTempFileName();

        // Both user-dictionary lines match the surface 東京, so the entry is written three times:
        // first with its own reading, then once per dictionary reading. The Latin-letter reading
        // "pc" is spelled out as letter sounds.
        Vocab2Ipa.Execute(Write("東京+トーキョー+名詞-固有名詞-地域-一般_東京\n"), Write("東京 ひがしきょう\n東京 pc\n"), output);

        Assert.Equal(new[] { "東京+トーキョー+名詞-固有名詞-地域-一般_東京  t o: ky o:", "東京+トーキョー+名詞-固有名詞-地域-一般_東京  h i g a sh i ky o u",
                "東京+トーキョー+名詞-固有名詞-地域-一般_東京  p i: sh i:" },
            File.ReadAllLines(output));
    }

    [Fact]
    public void TextNormalizerWritesTokensWithUserWordsAndNumbers()
    {
        var bin = BuildLMJobTests.BuildLMDir;
        TextNormalizer.JosushiDicPath = Path.Join(bin, "data", "ja", "common", "josushi.txt");
        TextNormalizer.MecabSystemDicDir = Path.Join(bin, "OSS", "mecab", "dic", "ipadic");
        TextNormalizer.MecabDictIndexExecPath = Path.Join(bin, "OSS", "mecab", "bin", "mecab-dict-index");
        var output = Path.GetTempFileName();

        // The expected line shows what the normalizer does. The two readings for テレザ merge into
        // one token joined by &, the digit 3 becomes 三, and the comma and the full stop each
        // become <sp>. Half-width ABC comes out as full-width, and the line is wrapped in <s> and
        // </s>.
        TextNormalizer.Execute(Write("テレザは3個、ABC。\n"), Write("テレザ てれざ\nテレザ てれさ\n"), output);

        Assert.Equal(new[] {
            "<s> テレザ+てれざ&てれさ+名詞-固有名詞-一般_テレザ は+ワ+助詞-係助詞_は 三+サン+名詞-数_三 " +
            "個+コ+名詞-接尾-助数詞_個 <sp> ＡＢＣ+エイビーシー+名詞-固有名詞-組織_ＡＢＣ <sp> </s>" }, File.ReadAllLines(output));
    }
}
