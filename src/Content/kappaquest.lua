function loadresources() loadbuiltin("coin.ogg", "sound") end
function init() kappa, x, y, vy, score, cx, cy = sprite("KappaWater"), 240, 200, 0, 0, randint(20, 460), randint(40, 110) end
function update()
    if t() > 45 then
        if score >= 10000 then _achievement("KAPPA_QUEST_MASTER") end
        exit(score // 500, score) return
    end
    x = min(max(x + (input(2) and 3 or 0) - (input(1) and 3 or 0), 0), 464)
    if y < 120 or vy < 0 then y, vy = y + vy, vy + 0.2
    else
        vy, y = 0, min(max(y + (input(8) and 2 or 0) - (input(4) and 2 or 0), 120), 254)
        if input(16) and not lastinput(16) and y < 130 then vy = -6 end
    end
    if abs(x - cx) < 12 and abs(y - cy) < 12 then playsfx("coin.ogg") score, cx, cy = score + 500, randint(20, 460), randint(40, 110) end
end
function render()
    cls()
    drawrect(0, 128, 480, 142, 0xFF2050C0)
    drawrect(cx - 4, cy - 8, 8, 16, 0xFF30C040)
    drawsprite(kappa, x, y)
    drawtext("Score " .. score .. "   Time " .. max(0, 45 - floor(t())), 8, 8)
end
