-- A handful of companies for the tests: Alfa (PT, a second registration with another NIF, two categories),
-- Beta (ES, entity 211), Gamma (GB), Delta (AO, twice in tblinfentities), Epsilon (only in tblcrmentreg),
-- Zeta (state 0, not migrated).
INSERT INTO tblcrmentreg VALUES
('a0000000-0000-0000-0000-000000000001', 'Empresa Alfa', '500000001', 1, '2010-01-01', '2020-01-01', 'R1', 'CRM-A'),
('a0000000-0000-0000-0000-000000000001', 'Empresa Alfa', '500000009', 1, '2011-01-01', '2020-01-01', 'R1', 'CRM-A2'),
('b0000000-0000-0000-0000-000000000002', 'Empresa Beta', '999999999', 2, '2012-01-01', '2020-01-01', 'R2', 'CRM-B'),
('c0000000-0000-0000-0000-000000000003', 'Gamma Ltd', 'GB123', 3, '2013-01-01', '2020-01-01', 'R3', 'CRM-C'),
('d0000000-0000-0000-0000-000000000004', 'Delta Lda', '540000004', 1, '2014-01-01', '2020-01-01', 'R4', 'CRM-D'),
('e0000000-0000-0000-0000-000000000005', 'Epsilon SA', '500000009', 1, '2015-01-01', '2020-01-01', 'R5', 'CRM-E'),
('f0000000-0000-0000-0000-000000000006', 'Zeta SA', '500000006', 0, '2016-01-01', '2020-01-01', 'R6', 'CRM-F');

INSERT INTO tblinfentities VALUES
(101, 'a0000000-0000-0000-0000-000000000001', 'DUNS-A', 'PT', 'alfa@example.com', '211000000', '211000001', '912345678', 'Rua da Alfândega 1', '1100-001', 'Lisboa', 'Lisboa', 'Lisboa Centro', 'www.alfa.pt'),
(211, 'b0000000-0000-0000-0000-000000000002', NULL, 'ES', NULL, NULL, NULL, NULL, 'Calle Mayor 2', '28001', NULL, 'Madrid', 'Madrid', NULL),
(102, 'c0000000-0000-0000-0000-000000000003', NULL, 'GB', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
(104, 'd0000000-0000-0000-0000-000000000004', NULL, 'AO', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
(105, 'd0000000-0000-0000-0000-000000000004', NULL, 'AO', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL);

INSERT INTO tblinfentCategLNK VALUES
(101, 'CAT-1', '2019-05-01'),
(101, 'CAT-2', '2019-06-01'),
(211, 'CAT-3', '2019-07-01');

INSERT INTO tblinfentProducts VALUES
(101, 'Consultoria'),
(101, 'Formação'),
(211, 'Transportes');

INSERT INTO tblinfentUsualSuppliers VALUES
(101, 211),
(101, 102);

INSERT INTO tblinfentACE VALUES
(900, 'a0000000-0000-0000-0000-000000000001', 60),
(900, 'b0000000-0000-0000-0000-000000000002', 40),
(901, 'b0000000-0000-0000-0000-000000000002', 50),
(901, 'c0000000-0000-0000-0000-000000000003', 30);

INSERT INTO tblinfentInterests VALUES
(101, 'PT-11', 'Lisboa', 1),
(101, 'CAT-1', 'Construção', 0),
(211, 'ES-M', 'Madrid', 1),
(102, 'CAT-2', 'Serviços', 0),
(104, 'CAT-3', 'Transportes', 0);
