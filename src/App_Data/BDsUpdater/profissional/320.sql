-- 320 (reports): a student's observations in a period are SinteseAluno rows (key "PERI#n" or "SEME#id", final or interim).
DROP TABLE IF EXISTS AvaliacaoIntercalar;
