items = {"AirPowerUp", "ArmorPowerUp", "EarthPowerUp", "FirePowerUp", "IcePowerUp", "PeltenoPowerUp", "SuperPowerUp", "WaterPowerUp",
    "BootPowerUp", "CloudPowerUp", "OnigiriPowerUp", "StealthPowerUp", "TaiyakiPowerUp", "SnorkelPowerUp", "ScarfPowerUp"}
function init() pos = randint(0, #items) end
function accept()
    if prize then ItemsAwarded = {prize} exit()
    elseif not speed then speed = random(0.4, 0.8) end
end
function update()
    if not speed or prize then return end
    pos, speed = pos + speed, speed * 0.97
    if speed < 0.01 then prize = items[floor(pos) % #items + 1] end
end
function render()
    cls()
    for k = -2, 2 do drawtext((k == 0 and "> " or "") .. items[(floor(pos) + k) % #items + 1], 240, 135 + k * 24, nil, nil, 0, 0, 1, 1) end
    drawtext(prize and "You won " .. prize .. "!" or "Spin the wheel!", 240, 30, nil, nil, 0, 0, 1, 1)
end
