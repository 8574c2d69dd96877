#!/usr/bin/env python3
# Stand-in for the Kaldi online decoder that model json files name as engine_options.process_name
# (the real decoder can't be had here). It is started the same way: the model's working folder as
# current directory, "--word-symbol-table=wfst/words.txt ... ark:- ark:/dev/null" as arguments, and
# a Kaldi wav archive on stdin ("<key> " followed by a RIFF/WAVE file, entries back to back, read as
# one continuous 16-bit stream). It takes no acoustic or language model: it splits the audio into
# voiced segments by energy (0.3 s of silence ends one) and names each steady-pitch run of a segment
# with a word of words.txt: the n-th word (specials like <eps> and #0 left out) stands for the pitch
# 200 + 100 * n Hz, measured by zero crossings over 50 ms windows. Output lines on stdout:
#   P <utt> <word> ...                     partial result of the segment in progress
#   W <utt> <start> <end> <conf> <word>    one word of a final result (seconds of input read)
#   F <utt> <start> <end> <conf>           end of the final result of segment <utt>
import array
import struct
import sys

WIN_SEC = 0.05       # pitch window
MIN_WINS = 2         # shorter runs are dropped as pitch glides between words
END_SILENCE = 0.3    # silence that ends a segment
POWER = 300.0        # RMS of a voiced window (16-bit samples)


def load_words(args):
    path = next((a.split('=', 1)[1] for a in args if a.startswith('--word-symbol-table=')), None)
    if path is None:
        sys.exit('online-decoder: --word-symbol-table is required')
    words = []
    with open(path, encoding='utf-8') as f:
        for line in f:
            parts = line.split()
            if parts and not (parts[0].startswith('<') or parts[0].startswith('#') or parts[0] == '!SIL'):
                words.append(parts[0])
    if not words:
        sys.exit('online-decoder: no words in ' + path)
    return words


def read_exact(stream, n):
    data = stream.read(n)
    return data if data is not None and len(data) == n else None


def read_entries(stream):
    """Yields (rate, channels, samples) for each wav archive entry."""
    while True:
        key = b''
        while True:
            c = stream.read(1)
            if not c:
                return
            if c == b' ':
                break
            key += c
        head = read_exact(stream, 12)
        if head is None or head[:4] != b'RIFF' or head[8:] != b'WAVE':
            sys.exit('online-decoder: bad wav entry ' + key.decode(errors='replace'))
        rate, channels = 16000, 1
        while True:
            chunk = read_exact(stream, 8)
            if chunk is None:
                return
            cid, size = chunk[:4], struct.unpack('<I', chunk[4:])[0]
            body = read_exact(stream, size)
            if body is None:
                return
            if cid == b'fmt ':
                channels, rate = struct.unpack('<HI', body[2:8])
            elif cid == b'data':
                samples = array.array('h', body[:len(body) - len(body) % 2])
                if sys.byteorder == 'big':
                    samples.byteswap()
                yield rate, channels, samples[::channels]
                break


class Decoder:
    def __init__(self, words):
        self.words = words
        self.pos = 0            # samples read so far
        self.rate = 16000
        self.win = []           # samples of the window being filled
        self.runs = []          # [word index, start, end, confidence sum, windows]
        self.silence = 0.0
        self.utt = 0

    def feed(self, rate, samples):
        self.rate = rate
        size = int(rate * WIN_SEC)
        for s in samples:
            self.win.append(s)
            if len(self.win) == size:
                self.window(self.win)
                self.win = []

    def window(self, win):
        start = self.pos / self.rate
        self.pos += len(win)
        end = self.pos / self.rate
        rms = (sum(s * s for s in win) / len(win)) ** 0.5
        if rms < POWER:
            self.silence += end - start
            if self.silence >= END_SILENCE:
                self.finish()
            return
        self.silence = 0.0
        crossings = sum(1 for a, b in zip(win, win[1:]) if (a < 0) != (b < 0))
        pitch = crossings / (2 * (end - start))
        n = round((pitch - 200) / 100)
        index = min(max(n, 1), len(self.words)) - 1
        conf = max(0.0, 1.0 - abs(pitch - (200 + 100 * n)) / 50.0) if 1 <= n <= len(self.words) else 0.0
        if self.runs and self.runs[-1][4] < MIN_WINS and self.runs[-1][0] != index:
            self.runs.pop()
        last = self.runs[-1] if self.runs else None
        if last and last[0] == index and start - last[2] <= WIN_SEC * 1.5:
            last[2], last[3], last[4] = end, last[3] + conf, last[4] + 1
            if last[4] == MIN_WINS:
                self.partial()
        else:
            self.runs.append([index, start, end, conf, 1])

    def kept(self):
        return [r for r in self.runs if r[4] >= MIN_WINS]

    def partial(self):
        print('P', self.utt + 1, *(self.words[r[0]] for r in self.kept()), flush=True)

    def finish(self):
        runs = self.kept()
        self.runs = []
        if not runs:
            return
        self.utt += 1
        confs = []
        for index, start, end, conf, wins in runs:
            confs.append(conf / wins)
            print('W', self.utt, '%.3f' % start, '%.3f' % end, '%.3f' % confs[-1], self.words[index])
        print('F', self.utt, '%.3f' % runs[0][1], '%.3f' % runs[-1][2], '%.3f' % (sum(confs) / len(confs)), flush=True)


def main():
    decoder = Decoder(load_words(sys.argv[1:]))
    for rate, _, samples in read_entries(sys.stdin.buffer):
        decoder.feed(rate, samples)
    if decoder.win:
        decoder.window(decoder.win)
    decoder.finish()


if __name__ == '__main__':
    main()
