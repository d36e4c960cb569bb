# Stand-in for the subjective-scoring ("translate") Gearman worker, which can't be had.
# Run under gearman-tools, which pipes each job's workload to stdin and returns stdout:
#   gearman -w -h 127.0.0.1 -p 4730 -f translate -- python3 stubs/translate_worker.py
# Workload {"translate": text, "english": [references...], "detail": true} -> {"0": score, ...},
# score = share of the reference's words (case and punctuation ignored) found in the text.
import json, re, sys

words = lambda s: re.sub(r"[^\w\s]", "", s.lower()).split()
job = json.loads(sys.stdin.buffer.read().decode("utf-8"))
said = set(words(job.get("translate") or ""))
scores = {}
for i, ref in enumerate(job.get("english") or []):
    w = words(ref)
    scores[str(i)] = round(sum(x in said for x in w) / len(w), 4) if w else 0
sys.stdout.write(json.dumps(scores))
