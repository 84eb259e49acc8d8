namespace X{}
