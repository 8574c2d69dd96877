/*
 * Produces the text lines of a Kaldi HMM topology, wrapped in <Topology> tags. It holds one entry
 * for non-silence phones and one for silence phones. Phone lists arrive separated by colons and
 * are written separated by spaces.
 */
using System.Collections.Generic;

namespace Jp.Co.Telleza.LMBuilder.Be;

public class GenTopo
{
    public static List<string> Execute(int nonSilStateNum, int silStateNum, string nonSilPhones, string silPhones)
    {
        List<string> linesTopology = new List<string>();
        linesTopology.Add("<Topology>");
        linesTopology.AddRange(WriteNonSilTopo(nonSilStateNum, nonSilPhones));
        linesTopology.AddRange(WriteSilTopo(silStateNum, silPhones));
        linesTopology.Add("</Topology>");

        return linesTopology;
    }

    private static List<string> WriteNonSilTopo(int numState, string phones)
    {
        List<string> lines = new List<string>();
        lines.Add("<TopologyEntry>");
        lines.Add("<ForPhones>");
        lines.Add(phones.Replace(':', ' '));
        lines.Add("</ForPhones>");
        for (int i = 0; i < numState; i++)
        {
            // Strict left-to-right: each emitting state i stays with 0.75 or advances to i+1 with
            // 0.25. For example, numState 3 gives emitting states 0 to 2 plus a final state 3.
            lines.Add($"<State> {i} <PdfClass> {i} <Transition> {i} 0.75 <Transition> {i + 1} 0.25 </State>");
        }
        lines.Add($"<State> {numState} </State>");
        lines.Add("</TopologyEntry>");
        return lines;
    }

    private static List<string> WriteSilTopo(int numState, string phones)
    {
        // Emitting silence states spread their mass evenly over numState-1 targets, so numState 5
        // gives 0.25 each; numState must be at least 2 for a finite value.
        float probPerState = 1f / (numState - 1);

        List<string> lines = new List<string>();
        lines.Add("<TopologyEntry>");
        lines.Add("<ForPhones>");
        lines.Add(phones.Replace(':', ' '));
        lines.Add("</ForPhones>");
        // State0 start
        var stateStr = "<State> 0 <PdfClass> 0 ";
        // State 0 can reach states 0 to numState-2, including itself.
        for (int j = 0; j < numState - 1; j++)
        {
            stateStr += $"<Transition> {j} {probPerState} ";
        }
        stateStr += "</State>";
        lines.Add(stateStr);
        // intermediate states
        for (int i = 1; i < numState - 1; i++)
        {
            stateStr = $"<State> {i} <PdfClass> {i} ";
            // Intermediate states reach states 1 to numState-1, so no state ever returns to state
            // 0.
            for (int j = 1; j < numState; j++)
            {
                stateStr += $"<Transition> {j} {probPerState} ";
            }
            stateStr += "</State>";
            lines.Add(stateStr);
        }
        // last emitting state
        lines.Add($"<State> {numState - 1} <PdfClass> {numState - 1} <Transition> {numState - 1} 0.75 <Transition> {numState} 0.25 </State>");
        // The non-emitting final state, reached from the last emitting state with probability
        // 0.25.
        lines.Add($"<State> {numState} </State>");
        lines.Add("</TopologyEntry>");
        return lines;
    }
} // class GenTopo
