-- The update's own texts. localization.db.3.zip beside is a gzipped SQLite database of the shipped texts
-- (src/Resources/localization.sql) with these rows.
INSERT INTO localization VALUES ('ARENA_RESULT_TITLE', 'ENGLISH', 'Arena');
INSERT INTO localization VALUES ('ARENA_WIN_TEXT', 'ENGLISH', 'Victory!');
INSERT INTO localization VALUES ('ARENA_LOSS_TEXT', 'ENGLISH', 'Defeat...');
