-- Tengu Thump: the arrows move the mallet over the nine holes and the main button thumps. Each
-- tengu (T) stays up a second and is 500 points when thumped; the game lasts 30 seconds.
local cx, cy, n, up, frames, score, over = 1, 1, 0, 60, 1800, 0, false

local function hole() return (n * 5 + 2) % 9 end

function navigate(dir)
    cx = min(2, max(0, cx + (dir == 1 and -1 or dir == 2 and 1 or 0)))
    cy = min(2, max(0, cy + (dir == 4 and -1 or dir == 8 and 1 or 0)))
end

function accept()
    if not over and cy * 3 + cx == hole() then n, up, score = n + 1, 60, score + 500 end
end

function update()
    if over then return end
    frames, up = frames - 1, up - 1
    if up == 0 then n, up = n + 1, 60 end
    if frames == 0 then
        over = true
        if score >= 10000 then _achievement("TENGU_THUMP_MASTER") end
        exit(score // 1000, score)
    end
end

function render()
    for i = 0, 8 do
        local x, y = 168 + i % 3 * 56, 40 + i // 3 * 56
        drawrect(x, y, 48, 48, i == cy * 3 + cx and 0xFF80C0C0 or 0xFF404040)
        if i == hole() then drawtext("T", x + 20, y + 16) end
    end
    drawtext("Time " .. ceil(frames / 60) .. "  Score " .. score, 168, 216)
end
