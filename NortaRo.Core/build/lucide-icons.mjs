// Builds the icon catalogue that IconLibrary reads (embedded as NortaRo.Icons.lucide-icons.json)
// from the npm package lucide-static: one row per icon { id, n, c, t, d }, where d is the icon's
// outline as absolute M/L/C/Z commands on the 24x24 grid (what IconGeometry.ParsePath reads).
// Usage: node lucide-icons.mjs <node_modules folder> <output file>
import { readFileSync, writeFileSync, renameSync, mkdirSync } from 'node:fs';
import { dirname, join } from 'node:path';

const [modules, output] = process.argv.slice(2);
const nodes = JSON.parse(readFileSync(join(modules, 'lucide-static', 'icon-nodes.json'), 'utf8'));
const tags = JSON.parse(readFileSync(join(modules, 'lucide-static', 'tags.json'), 'utf8'));

const K = 0.5522847498307936; // quarter-circle Bezier handle ratio
const num = v => { const r = Math.round(v * 1000) / 1000; return Object.is(r, -0) ? '0' : String(r); };
const f = a => a.map(Number);

// One SVG path, in any command form, as absolute M/L/C/Z.
function path(d) {
  const tokens = d.match(/[a-zA-Z]|[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?/g) ?? [];
  const out = [];
  let i = 0, cmd = '', x = 0, y = 0, sx = 0, sy = 0, cx = null, cy = null, qx = null, qy = null;
  const isCmd = t => /^[a-zA-Z]$/.test(t);
  const n = () => Number(tokens[i++]);
  // An arc flag is one digit, 0 or 1, and may run into what follows ("011", "1.5"), so only its first character is taken.
  const flag = () => {
    const t = tokens[i];
    if (t.length > 1) { tokens[i] = t.slice(1); return Number(t[0]); }
    i++; return Number(t);
  };
  const L = (nx, ny) => { out.push(`L ${num(nx)} ${num(ny)}`); x = nx; y = ny; };
  const C = (a, b, c, e, nx, ny) => { out.push(`C ${num(a)} ${num(b)} ${num(c)} ${num(e)} ${num(nx)} ${num(ny)}`); cx = c; cy = e; x = nx; y = ny; };
  while (i < tokens.length) {
    if (isCmd(tokens[i])) cmd = tokens[i++];
    else if (cmd === 'M') cmd = 'L';
    else if (cmd === 'm') cmd = 'l';
    const rel = cmd === cmd.toLowerCase();
    const ox = rel ? x : 0, oy = rel ? y : 0;
    let keepC = false, keepQ = false;
    switch (cmd.toUpperCase()) {
      case 'M': x = ox + n(); y = oy + n(); sx = x; sy = y; out.push(`M ${num(x)} ${num(y)}`); break;
      case 'L': { const nx = ox + n(), ny = oy + n(); L(nx, ny); break; }
      case 'H': L(ox + n(), y); break;
      case 'V': L(x, oy + n()); break;
      case 'C': { const a = ox + n(), b = oy + n(), c = ox + n(), e = oy + n(), nx = ox + n(), ny = oy + n(); C(a, b, c, e, nx, ny); keepC = true; break; }
      case 'S': {
        const a = cx === null ? x : 2 * x - cx, b = cy === null ? y : 2 * y - cy;
        const c = ox + n(), e = oy + n(), nx = ox + n(), ny = oy + n(); C(a, b, c, e, nx, ny); keepC = true; break;
      }
      case 'Q': case 'T': {
        let px, py;
        if (cmd.toUpperCase() === 'Q') { px = ox + n(); py = oy + n(); }
        else { px = qx === null ? x : 2 * x - qx; py = qy === null ? y : 2 * y - qy; }
        const nx = ox + n(), ny = oy + n();
        C(x + 2 / 3 * (px - x), y + 2 / 3 * (py - y), nx + 2 / 3 * (px - nx), ny + 2 / 3 * (py - ny), nx, ny);
        qx = px; qy = py; keepQ = true; break;
      }
      case 'A': {
        const rx = n(), ry = n(), rot = n(), large = flag(), sweep = flag(), nx = ox + n(), ny = oy + n();
        arc(x, y, rx, ry, rot, large, sweep, nx, ny).forEach(s => C(...s));
        x = nx; y = ny; break;
      }
      case 'Z': out.push('Z'); x = sx; y = sy; break;
      default: throw new Error(`Unknown path command ${cmd} in ${d}`);
    }
    if (!keepC) { cx = cy = null; }
    if (!keepQ) { qx = qy = null; }
  }
  return out.join(' ');
}

// An elliptical arc (SVG endpoint form) as cubic segments of at most 90 degrees.
function arc(x1, y1, rx, ry, rotDeg, large, sweep, x2, y2) {
  if (x1 === x2 && y1 === y2) return [];
  rx = Math.abs(rx); ry = Math.abs(ry);
  if (rx === 0 || ry === 0) return [[x1, y1, x2, y2, x2, y2]];
  const phi = rotDeg * Math.PI / 180, cos = Math.cos(phi), sin = Math.sin(phi);
  const dx = (x1 - x2) / 2, dy = (y1 - y2) / 2;
  const xp = cos * dx + sin * dy, yp = -sin * dx + cos * dy;
  const lambda = (xp * xp) / (rx * rx) + (yp * yp) / (ry * ry);
  if (lambda > 1) { rx *= Math.sqrt(lambda); ry *= Math.sqrt(lambda); }
  const sign = large === sweep ? -1 : 1;
  const num2 = rx * rx * ry * ry - rx * rx * yp * yp - ry * ry * xp * xp;
  const co = sign * Math.sqrt(Math.max(0, num2 / (rx * rx * yp * yp + ry * ry * xp * xp)));
  const cxp = co * rx * yp / ry, cyp = -co * ry * xp / rx;
  const ccx = cos * cxp - sin * cyp + (x1 + x2) / 2, ccy = sin * cxp + cos * cyp + (y1 + y2) / 2;
  const ang = (ux, uy, vx, vy) => { const a = Math.atan2(ux * vy - uy * vx, ux * vx + uy * vy); return a; };
  let t1 = ang(1, 0, (xp - cxp) / rx, (yp - cyp) / ry);
  let dt = ang((xp - cxp) / rx, (yp - cyp) / ry, (-xp - cxp) / rx, (-yp - cyp) / ry);
  if (!sweep && dt > 0) dt -= 2 * Math.PI;
  if (sweep && dt < 0) dt += 2 * Math.PI;
  const parts = Math.max(1, Math.ceil(Math.abs(dt) / (Math.PI / 2) - 1e-9));
  const step = dt / parts, h = 4 / 3 * Math.tan(step / 4);
  const pt = t => [ccx + rx * Math.cos(t) * cos - ry * Math.sin(t) * sin, ccy + rx * Math.cos(t) * sin + ry * Math.sin(t) * cos];
  const der = t => [-rx * Math.sin(t) * cos - ry * Math.cos(t) * sin, -rx * Math.sin(t) * sin + ry * Math.cos(t) * cos];
  const segs = [];
  for (let k = 0; k < parts; k++) {
    const a = t1 + k * step, b = a + step;
    const [ax, ay] = pt(a), [bx, by] = k === parts - 1 ? [x2, y2] : pt(b), [dax, day] = der(a), [dbx, dby] = der(b);
    segs.push([ax + h * dax, ay + h * day, bx - h * dbx, by - h * dby, bx, by]);
  }
  return segs;
}

function ellipse(cx, cy, rx, ry) {
  const kx = rx * K, ky = ry * K;
  return [`M ${num(cx + rx)} ${num(cy)}`,
    `C ${num(cx + rx)} ${num(cy + ky)} ${num(cx + kx)} ${num(cy + ry)} ${num(cx)} ${num(cy + ry)}`,
    `C ${num(cx - kx)} ${num(cy + ry)} ${num(cx - rx)} ${num(cy + ky)} ${num(cx - rx)} ${num(cy)}`,
    `C ${num(cx - rx)} ${num(cy - ky)} ${num(cx - kx)} ${num(cy - ry)} ${num(cx)} ${num(cy - ry)}`,
    `C ${num(cx + kx)} ${num(cy - ry)} ${num(cx + rx)} ${num(cy - ky)} ${num(cx + rx)} ${num(cy)}`, 'Z'].join(' ');
}

function rect(a) {
  const [x, y, w, h] = f([a.x ?? 0, a.y ?? 0, a.width, a.height]);
  let rx = Number(a.rx ?? a.ry ?? 0), ry = Number(a.ry ?? a.rx ?? 0);
  rx = Math.min(rx, w / 2); ry = Math.min(ry, h / 2);
  if (rx <= 0 || ry <= 0) return `M ${num(x)} ${num(y)} L ${num(x + w)} ${num(y)} L ${num(x + w)} ${num(y + h)} L ${num(x)} ${num(y + h)} Z`;
  const kx = rx * (1 - K), ky = ry * (1 - K);
  return [`M ${num(x + rx)} ${num(y)}`, `L ${num(x + w - rx)} ${num(y)}`,
    `C ${num(x + w - kx)} ${num(y)} ${num(x + w)} ${num(y + ky)} ${num(x + w)} ${num(y + ry)}`,
    `L ${num(x + w)} ${num(y + h - ry)}`,
    `C ${num(x + w)} ${num(y + h - ky)} ${num(x + w - kx)} ${num(y + h)} ${num(x + w - rx)} ${num(y + h)}`,
    `L ${num(x + rx)} ${num(y + h)}`,
    `C ${num(x + kx)} ${num(y + h)} ${num(x)} ${num(y + h - ky)} ${num(x)} ${num(y + h - ry)}`,
    `L ${num(x)} ${num(y + ry)}`,
    `C ${num(x)} ${num(y + ky)} ${num(x + kx)} ${num(y)} ${num(x + rx)} ${num(y)}`, 'Z'].join(' ');
}

function points(list, close) {
  const p = f(list.trim().split(/[\s,]+/));
  const parts = [];
  for (let k = 0; k + 1 < p.length; k += 2) parts.push(`${k === 0 ? 'M' : 'L'} ${num(p[k])} ${num(p[k + 1])}`);
  if (close) parts.push('Z');
  return parts.join(' ');
}

function element([tag, a]) {
  switch (tag) {
    case 'path': return path(a.d);
    case 'circle': return ellipse(Number(a.cx ?? 0), Number(a.cy ?? 0), Number(a.r), Number(a.r));
    case 'ellipse': return ellipse(Number(a.cx ?? 0), Number(a.cy ?? 0), Number(a.rx), Number(a.ry));
    case 'rect': return rect(a);
    case 'line': return `M ${num(Number(a.x1 ?? 0))} ${num(Number(a.y1 ?? 0))} L ${num(Number(a.x2 ?? 0))} ${num(Number(a.y2 ?? 0))}`;
    case 'polyline': return points(a.points, false);
    case 'polygon': return points(a.points, true);
    default: throw new Error(`Unknown element ${tag}`);
  }
}

const title = id => id.split('-').map(w => w.charAt(0).toUpperCase() + w.slice(1)).join(' ');
const rows = Object.keys(nodes).sort().map(id => ({
  id,
  n: title(id),
  c: 'Lucide',
  t: tags[id] ?? [],
  d: nodes[id].map(element).join(' '),
}));

mkdirSync(dirname(output), { recursive: true });
const temp = `${output}.${process.pid}.tmp`;
writeFileSync(temp, JSON.stringify(rows));
renameSync(temp, output);
console.log(`lucide-icons: ${rows.length} icons -> ${output}`);
