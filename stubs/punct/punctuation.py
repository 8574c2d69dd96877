#!/usr/bin/env python3
# Stand-in for the punctuation model runner that AddPunctuation starts as
# "python3 punctuation.py punctuation.model" in <plugin>/ext/punct (the real model can't be had
# here). Each stdin line holds words as "text+pron+pos" separated by spaces; for each line it prints
# the words' texts, in the same number, with the mark the model file gives for the word's part of
# speech appended (model lines: "<pos prefix><TAB><mark>", the prefix EOS for a line's last word).
import sys

rules = []
with open(sys.argv[1], encoding='utf-8') as f:
    for line in f:
        if line.strip() and not line.startswith('#'):
            prefix, mark = line.rstrip('\n').split('\t')
            rules.append((prefix, mark))

for line in sys.stdin:
    words = line.split()
    out = []
    for i, word in enumerate(words):
        text, _, rest = word.partition('+')
        pos = rest.partition('+')[2]
        eos = i == len(words) - 1
        mark = next((m for p, m in rules if (p == 'EOS' and eos) or (p != 'EOS' and pos.startswith(p))), '')
        out.append(text + mark)
    print(' '.join(out))
