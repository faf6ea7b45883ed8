-- BUS.db의 스키마와 예제 정류장 (README의 예제 위치 37.2701,127.0101 주변)
CREATE TABLE BUSSTOP (LID integer primary key, name text, ID integer, LATITUDE real, LONGITUDE real, region text);
CREATE TABLE favourites (name text, ID integer, LID integer);

INSERT INTO BUSSTOP VALUES (1, '수원역', 20001, 37.2700, 127.0100, '경기');
INSERT INTO BUSSTOP VALUES (2, '매산로입구', 20002, 37.2680, 127.0085, '경기');
INSERT INTO BUSSTOP VALUES (3, '시청앞', 23001, 37.2725, 127.0130, '서울');
INSERT INTO BUSSTOP VALUES (4, '중앙시장', 23002, 37.2760, 127.0170, '서울');
-- 검색 범위 밖
INSERT INTO BUSSTOP VALUES (5, '북문', 20003, 37.3000, 127.0500, '경기');
