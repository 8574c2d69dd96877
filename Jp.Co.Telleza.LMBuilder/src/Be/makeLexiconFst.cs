/*
 * Converts a lexicon with pronunciation probabilities into text arcs of an OpenFst lexicon
 * transducer, with phones as input and words as output. Fixed states are 0 (start), 1 (the loop
 * where every word begins and ends), 2 (after optional silence) and 3 (silence disambiguation when
 * used). Word-internal states are numbered after those. Execute passes the next free state number
 * through WriteOneState line by line, so state numbers stay unique across the whole lexicon.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Be;

public class MakeLexiconFst
{
    enum State
    {
        START,
        LOOP,
        SIL,
        DISAMBIG
    }

    /// <summary>
    /// Convert the lexicon to an OpenFST text file with symbolic labels
    /// </summary>
    public static List<string> Execute(string srcPath, double silProb, string silPhone, string silDisambig)
    {
        // Costs are negative natural logs; silProb 0.5 makes both about 0.693, and silProb 0 or 1
        // makes one of them infinite.
        var silCost = -Math.Log(silProb);
        var noSilCost = -Math.Log(1 - silProb);
        (var linesFst, var nextState) = WriteInitial(silPhone, silDisambig, silCost, noSilCost);

        using (var reader = new StreamReader(new FileStream(srcPath, FileMode.Open, FileAccess.Read)))
        {
            string? line = string.Empty;
            while ((line = reader.ReadLine()) != null)
            {
                (var linesState, nextState) = WriteOneState(line, nextState, silPhone, silCost, noSilCost);
                linesFst.AddRange(linesState);
            }
        }

        // Marks the loop state as final with weight 0.
        linesFst.Add($"{(int)State.LOOP}\t0");

        return linesFst;
    }

    private static (List<string>, int) WriteInitial(string silPhone, string silDisambig, double silCost, double noSilCost)
    {
        List<string> linesFst = new List<string>();

        linesFst.Add(FormattableString.Invariant($"{(int)State.START}\t{(int)State.LOOP}\t<eps>\t<eps>\t{noSilCost}"));

        int _nextState;
        // Without silDisambig, silence leads straight back to the loop and state 3 is left free
        // for words.
        if (string.IsNullOrEmpty(silDisambig))
        {
            linesFst.Add(FormattableString.Invariant($"{(int)State.START}\t{(int)State.LOOP}\t{silPhone}\t<eps>\t{silCost}"));
            linesFst.Add($"{(int)State.SIL}\t{(int)State.LOOP}\t{silPhone}\t<eps>");
            _nextState = (int)State.DISAMBIG;
        }
        else
        {
            // With silDisambig, silence passes through state 3, which emits the disambiguation
            // symbol before returning to the loop.
            linesFst.Add(FormattableString.Invariant($"{(int)State.START}\t{(int)State.DISAMBIG}\t{silPhone}\t<eps>\t{silCost}"));
            linesFst.Add($"{(int)State.SIL}\t{(int)State.DISAMBIG}\t{silPhone}\t<eps>");
            linesFst.Add($"{(int)State.DISAMBIG}\t{(int)State.LOOP}\t{silDisambig}\t<eps>");
            _nextState = (int)State.DISAMBIG + 1;
        }

        return (linesFst, _nextState);
    }

    private static (List<string>, int) WriteOneState(string line, int initState, string silPhone, double silCost, double noSilCost)
    {
        List<string> linesFst = new();
        int nextState = initState;

        // Expected line shape is word, probability, then phones, e.g. "cat 1.0 k a t"; an empty
        // line throws, and a line with no phones adds no arcs.
        string[] phones = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        string head = phones[0];
        // A probability of 1 gives cost 0, so no weight column is written on the first arc.
        double headCost = -Math.Log(double.Parse(phones[1], CultureInfo.InvariantCulture));
        string appendix = string.Empty;
        if (headCost != 0)
        {
            appendix = FormattableString.Invariant($"\t{headCost}");
        }
        int fromState = (int)State.LOOP;
        phones = phones.Skip(2).ToArray();
        while (phones.Length != 0)
        {
            string phone = phones[0];
            phones = phones.Skip(1).ToArray();
            // Every phone but the last moves to a new state; the word and its cost go only on the
            // first arc, and later arcs output epsilon.
            if (phones.Length != 0)
            {
                int toState = nextState++;
                linesFst.Add($"{fromState}\t{toState}\t{phone}\t{head}{appendix}");

                head = "<eps>";
                appendix = string.Empty;
                headCost = 0;
                fromState = toState;
            }
            else if (string.IsNullOrEmpty(silPhone) || (silPhone != phone))
            {
                // With silProb 0.5 and nextState 4, "cat 1.0 k a t" gives 1→4 k:cat, 4→5 a:<eps>,
                // then 5→1 and 5→2 on t, each costing 0.693, and returns 6.
                var cost = noSilCost + headCost;
                var costSil = silCost + headCost;
                linesFst.Add(FormattableString.Invariant($"{fromState}\t{(int)State.LOOP}\t{phone}\t{head}\t{cost}"));
                linesFst.Add(FormattableString.Invariant($"{fromState}\t{(int)State.SIL}\t{phone}\t{head}\t{costSil}"));
            }
            else
            {
                // A pronunciation ending in the silence phone gets no optional silence after it,
                // only the arc back to the loop.
                linesFst.Add($"{fromState}\t{(int)State.LOOP}\t{phone}\t{head}{appendix}");
            }
        }

        return (linesFst, nextState);
    }
} // class MakeLexiconFst
