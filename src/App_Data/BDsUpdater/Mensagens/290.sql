-- 290 (marks and assessment): a module roadmap is shown to students once published.
ALTER TABLE M_RoteiroSybenia ADD COLUMN IF NOT EXISTS Publicado boolean NOT NULL DEFAULT false;
