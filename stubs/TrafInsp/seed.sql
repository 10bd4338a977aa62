-- Minimal seed: the server, one user, one administrator account, one group.
insert into Settings (Name, Value) values ('ServerName', 'gateway'), ('ServerID', '1');
insert into UsersAndGroups (GUID, DisplayName, UserName, OwnerGroup, IsGroup) values
    ('{6F9619FF-8B86-D011-B42D-00C04FC964FF}', 'Users', 'Users', null, 1),
    ('{3F2504E0-4F89-11D3-9A0C-0305E82C3301}', 'Ivan Petrov', 'ivan', '{6F9619FF-8B86-D011-B42D-00C04FC964FF}', 0);
insert into Authorizations (Address, UserGUID, PermLevel) values
    ('127.0.0.1', '{3F2504E0-4F89-11D3-9A0C-0305E82C3301}', 0);
insert into ContentCategory (ContentCategoryId, DisplayName) values
    (1, 'News'), (2, 'Social networks'), (3, 'Games'), (4, 'Shopping');
