-- Stand-in for the bundled WhoDAT add-on; the real add-on is another program of the same maker.
WhoDAT_Data = WhoDAT_Data or {}
local frame = CreateFrame("Frame")
frame:RegisterEvent("PLAYER_LOGIN")
frame:SetScript("OnEvent", function() WhoDAT_Data.lastLogin = time() end)
