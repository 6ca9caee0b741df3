internal delegate void CellVisitor();
