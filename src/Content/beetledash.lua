-- Beetle Dash: the arrows dig the beetle (B) through the dirt, 10 points a block, and each apple
-- (A) is 1000. All five apples before the minute runs out add 100 points for each second left.
local apples = { ["4,2"] = true, ["8,1"] = true, ["2,5"] = true, ["7,4"] = true, ["10,5"] = true }
local dug, bx, by, got, score, frames, over = { ["1,1"] = true }, 1, 1, 0, 0, 3600, false

local function finish()
    over = true
    if got == 5 then
        score = score + frames // 60 * 100
        if score >= 10000 then _achievement("BEETLE_DASH_MASTER") end
    end
    exit(score // 1000, score)
end

function navigate(dir)
    if over then return end
    local nx = bx + (dir == 1 and -1 or dir == 2 and 1 or 0)
    local ny = by + (dir == 4 and -1 or dir == 8 and 1 or 0)
    if nx < 1 or nx > 10 or ny < 1 or ny > 5 then return end
    bx, by = nx, ny
    local k = bx .. "," .. by
    if not dug[k] then dug[k], score = true, score + 10 end
    if apples[k] then apples[k], got, score = nil, got + 1, score + 1000 end
    if got == 5 then finish() end
end

function update()
    if over then return end
    frames = frames - 1
    if frames == 0 then finish() end
end

function render()
    for y = 1, 5 do
        for x = 1, 10 do
            local k = x .. "," .. y
            if not dug[k] then drawrect(96 + x * 24, 40 + y * 24, 24, 24, 0xFF2050A0) end
            if apples[k] then drawtext("A", 104 + x * 24, 44 + y * 24) end
        end
    end
    drawtext("B", 104 + bx * 24, 44 + by * 24)
    drawtext("Apples " .. got .. "/5  Time " .. ceil(frames / 60) .. "  Score " .. score, 120, 208)
end
