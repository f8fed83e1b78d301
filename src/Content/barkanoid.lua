-- Barkanoid: left and right move the paddle and the main button serves the ball. Each block is
-- 300 points; breaking all the blocks adds 1000 for each ball left. A ball past the paddle is lost.
local blocks, left, px, bx, by, vx, vy, balls, score, held, over = {}, 30, 216, 0, 0, 0, 0, 3, 0, true, false

function init()
    for r = 0, 2 do
        for c = 0, 9 do add(blocks, { x = 40 + c * 40, y = 40 + r * 16, on = true }) end
    end
end

local function finish()
    over = true
    if left == 0 then
        score = score + balls * 1000
        if score >= 10000 then _achievement("BARKANOID_MASTER") end
    end
    exit(score // 1000, score)
end

function accept()
    if held then held, vx, vy = false, 2, -3 end
end

function update()
    if over then return end
    if input(1) then px = max(0, px - 4) end
    if input(2) then px = min(432, px + 4) end
    if held then bx, by = px + 22, 240 return end
    bx, by = bx + vx, by + vy
    if bx <= 0 or bx >= 476 then vx = -vx end
    if by <= 0 then vy = -vy end
    if vy > 0 and by >= 240 and by < 246 and bx + 4 >= px and bx <= px + 48 then
        vy, vx = -vy, (bx - px - 22) // 6
    end
    for _, b in ipairs(blocks) do
        if b.on and bx + 4 > b.x and bx < b.x + 38 and by + 4 > b.y and by < b.y + 14 then
            b.on, vy, left, score = false, -vy, left - 1, score + 300
            break
        end
    end
    if left == 0 then finish()
    elseif by > 270 then
        balls, held = balls - 1, true
        if balls == 0 then finish() end
    end
end

function render()
    for _, b in ipairs(blocks) do
        if b.on then drawrect(b.x, b.y, 38, 14, 0xFF3080E0) end
    end
    drawrect(px, 244, 48, 6, 0xFFFFFFFF)
    drawrect(bx, by, 4, 4, 0xFFFFFFFF)
    drawtext("Blocks " .. left .. "  Balls " .. balls .. "  Score " .. score, 8, 8)
end
