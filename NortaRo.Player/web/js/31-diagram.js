/* Diagrams: the shapes and lines the publisher laid out, drawn as SVG, with their text at the diagram's font size and
   each shape's detail lines below its text. */

function drawDiagramLayout(lay, e, fontSize) {
  var ns = 'http://www.w3.org/2000/svg';
  var svg = doc.createElementNS(ns, 'svg');
  svg.setAttribute('viewBox', '0 0 ' + lay.w + ' ' + lay.h);
  svg.setAttribute('class', 'cf-diagram-svg');
  each(lay.lines, function (l) {
    var p = doc.createElementNS(ns, 'path');
    p.setAttribute('d', l.d); p.setAttribute('fill', 'none'); p.setAttribute('stroke', color(l.color) || '#555');
    svg.appendChild(p);
    if (l.head) { var hd = doc.createElementNS(ns, 'path'); hd.setAttribute('d', l.head); hd.setAttribute('fill', color(l.color) || '#555'); svg.appendChild(hd); }
  });
  each(lay.shapes, function (s) {
    var g = doc.createElementNS(ns, 'g');
    g.setAttribute('transform', 'translate(' + s.x + ',' + s.y + ')');
    if (s.d) {
      var p = doc.createElementNS(ns, 'path');
      p.setAttribute('d', s.d); p.setAttribute('fill', color(s.fill) || 'none');
      if (s.stroke) { p.setAttribute('stroke', color(s.stroke)); p.setAttribute('stroke-width', s.sw || 1); }
      if (s.opacity != null) p.setAttribute('opacity', s.opacity);
      g.appendChild(p);
    }
    var f = doc.createElementNS(ns, 'foreignObject');
    f.setAttribute('width', s.w); f.setAttribute('height', s.h);
    var div = doc.createElement('div');
    div.className = 'cf-diagram-text';
    div.style.color = color(s.tc) || '#111';
    div.style.textAlign = s.align || 'center';
    if (s.bold) div.style.fontWeight = 'bold';
    if (fontSize) div.style.fontSize = px(fontSize);
    div.textContent = s.text || '';
    each(String(s.detail || '').split('\n'), function (line) {
      if (!line) return;
      var dl = doc.createElement('div');
      dl.className = 'cf-diagram-detail';
      dl.textContent = line;
      div.appendChild(dl);
    });
    f.appendChild(div);
    g.appendChild(f);
    svg.appendChild(g);
  });
  e.appendChild(svg);
}

registerKind('diagram', function (o, e) {
  var d = o.diagram;
  if (!d) return;
  var useCompact = d.compact && e.clientWidth && e.clientWidth < 480;
  drawDiagramLayout(useCompact ? d.compact : d.wide, e, d.fontSize);
});
