kappas = {"Coleslaw", "Wasabi", "Natto", "Mochi"}
function init() kappa, pick, pos, pace, frames = sprite("KappaFire"), 1, {0, 0, 0, 0}, {}, 0 end
function navigate(d) if not racing and d >= 4 then pick = (pick + (d == 8 and 0 or 2)) % 4 + 1 end end
function accept()
    if not racing then racing = true for i = 1, 4 do pace[i] = random(0.45, 0.65) end
    elseif not done then pos[pick] = pos[pick] + 5 end
end
function update()
    if not racing then return end
    if done then if t() > done + 1 then exit(5 - place, max(0, 1200 - frames) * 10) end return end
    frames = frames + 1
    for i = 1, 4 do if i ~= pick then pos[i] = pos[i] + pace[i] end end
    if pos[pick] >= 360 then
        place = 1
        for i = 1, 4 do if i ~= pick and pos[i] >= 360 then place = place + 1 end end
        if place == 1 and kappas[pick] == "Coleslaw" then _achievement("COLESLAW") end
        done = t()
    end
end
function render()
    cls()
    drawtext(done and "Place " .. place .. "!" or racing and "Mash to race!" or "Pick your kappa", 8, 8)
    drawrect(440, 30, 4, 200, 0xFFFF4020)
    for i = 1, 4 do
        drawtext((i == pick and "> " or "") .. kappas[i], 8, 40 + (i - 1) * 48)
        drawsprite(kappa, 80 + min(pos[i], 360), 40 + (i - 1) * 48)
    end
end
