function loadresources() loadbuiltin("coin.ogg", "sound") loadbuiltin("wrong.ogg", "sound") end
function init()
    randomseed(_getsavehash())
    cards, open, cur, misses, found, CoinsAwarded = {}, {}, 1, 0, 0, 0
    for i = 1, 12 do cards[i] = sub("ABCDEF", (i + 1) // 2, (i + 1) // 2) end
    for i = 12, 2, -1 do local j = randint(1, i + 1) cards[i], cards[j] = cards[j], cards[i] end
end
function navigate(d) cur = (cur - 1 + ({[1] = -1, [2] = 1, [4] = -4, [8] = 4})[d]) % 12 + 1 end
function accept()
    if over then exit() return end
    if wrong then open[wrong[1]], open[wrong[2]], wrong = nil, nil, nil end
    if open[cur] then return end
    open[cur] = true
    if not first then first = cur return end
    if cards[first] == cards[cur] then
        playsfx("coin.ogg") CoinsAwarded, found = CoinsAwarded + 1, found + 1
        if found == 6 then _achievement("MEMORY_FULL_CLEAR") over = "Full clear!" end
    else
        playsfx("wrong.ogg") misses, wrong = misses + 1, {first, cur}
        if misses == 4 then over = "Game over" end
    end
    first = nil
end
function render()
    cls()
    drawtext("Coins " .. CoinsAwarded .. "   Wrong " .. misses .. "/4", 8, 8)
    for i = 1, 12 do
        local x, y = 40 + (i - 1) % 4 * 104, 32 + (i - 1) // 4 * 72
        drawrect(x, y, 88, 60, i == cur and 0xFFFFD040 or 0xFF3060A0)
        if open[i] then drawtext(cards[i], x + 40, y + 24) end
    end
    if over then drawtext(over, 8, 250) end
end
