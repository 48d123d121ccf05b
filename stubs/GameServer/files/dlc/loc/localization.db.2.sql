CREATE TABLE localization (key TEXT NOT NULL, language TEXT NOT NULL, text TEXT NOT NULL, PRIMARY KEY (key, language));
INSERT INTO localization VALUES ('GAME_TITLE', 'ENGLISH', 'Heroes of the Vortex');
INSERT INTO localization VALUES ('BUTTON_OK', 'ENGLISH', 'OK');
