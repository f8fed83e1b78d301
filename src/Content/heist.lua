-- Haunted Heist: the arrows walk Yuzu (Y) through the house; each treasure ($) is 100 points and
-- leaving by the door (E) 200 more. A ghost (G) that meets her ends the game with what she holds.
local map = {
    "############",
    "#E..$...#.$#",
    "#.##.##.#..#",
    "#..........#",
    "#.##.##.##.#",
    "#$........$#",
    "############",
}
local ghosts = { { x = 11, y = 4, dx = -1 }, { x = 2, y = 6, dx = 1 } }
local px, py, treasure, taken, frames, over = 2, 2, 0, {}, 0, false

local function cell(x, y) return sub(map[y], x, x) end

local function caught()
    for _, g in ipairs(ghosts) do
        if g.x == px and g.y == py then return true end
    end
    return false
end

local function finish(escaped)
    over = true
    local score = treasure * 100 + (escaped and 200 or 0)
    if escaped and treasure == 4 then _achievement("HAUNTED_HEIST_MASTER") end
    exit(score // 100, score)
end

function navigate(dir)
    if over then return end
    local nx = px + (dir == 1 and -1 or dir == 2 and 1 or 0)
    local ny = py + (dir == 4 and -1 or dir == 8 and 1 or 0)
    if cell(nx, ny) == "#" then return end
    px, py = nx, ny
    if cell(px, py) == "$" and not taken[px .. "," .. py] then
        taken[px .. "," .. py] = true
        treasure = treasure + 1
    end
    if caught() then finish(false) elseif cell(px, py) == "E" then finish(true) end
end

function update()
    frames = frames + 1
    if over or frames % 20 ~= 0 then return end
    for _, g in ipairs(ghosts) do
        if cell(g.x + g.dx, g.y) == "#" then g.dx = -g.dx end
        g.x = g.x + g.dx
    end
    if caught() then finish(false) end
end

function render()
    for y = 1, #map do
        for x = 1, #map[y] do
            local c = cell(x, y)
            if c == "#" then drawrect(72 + x * 24, 8 + y * 24, 24, 24, 0xFF604040)
            elseif c == "E" or (c == "$" and not taken[x .. "," .. y]) then drawtext(c, 80 + x * 24, 12 + y * 24) end
        end
    end
    for _, g in ipairs(ghosts) do drawtext("G", 80 + g.x * 24, 12 + g.y * 24) end
    drawtext("Y", 80 + px * 24, 12 + py * 24)
    drawtext("Treasure " .. treasure .. "/4  Score " .. treasure * 100, 96, 208)
end
